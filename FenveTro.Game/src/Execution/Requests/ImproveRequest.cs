/*
 * Builds an improve request that holds only a newly generated id and fixed log text.
 */
using FenveTro.Game.GameState;

namespace FenveTro.Game.Execution.Requests;

public sealed record ImproveRequest(
    Guid RequestId
) : Request(RequestId)
{
    public static ImproveRequest Create(CoreLoop coreLoop)
    {
        return new ImproveRequest(Guid.NewGuid());
    }

    public override string ToString() => "Improve request";
}
