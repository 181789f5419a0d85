/*
 * Builds a gamble request that holds only a newly generated id and fixed log text.
 */
using FenveTro.Game.GameState;

namespace FenveTro.Game.Execution.Requests;

public sealed record GambleRequest(
    Guid RequestId
) : Request(RequestId)
{
    public static GambleRequest Create(CoreLoop coreLoop)
    {
        return new GambleRequest(Guid.NewGuid());
    }

    public override string ToString() => "Gamble request";
}
