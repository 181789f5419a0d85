/*
 * Builds an execute-program request that holds only a newly generated id, plus a fixed text for
 * logs.
 */
using FenveTro.Game.GameState;

namespace FenveTro.Game.Execution.Requests;

public sealed record ExecuteProgramRequest(
    Guid RequestId
) : Request(RequestId)
{
    public static ExecuteProgramRequest Create(CoreLoop coreLoop)
    {
        return new ExecuteProgramRequest(Guid.NewGuid());
    }

    public override string ToString() => "Execute program request";
}
