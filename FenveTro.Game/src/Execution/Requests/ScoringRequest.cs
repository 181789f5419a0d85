/*
 * Builds a scoring request that holds only a newly generated id and fixed log text.
 */
using FenveTro.Game.GameState;

namespace FenveTro.Game.Execution.Requests;

public sealed record ScoringRequest(
    Guid RequestId
) : Request(RequestId)
{
    public static ScoringRequest Create(CoreLoop coreLoop)
    {
        return new ScoringRequest(Guid.NewGuid());
    }

    public override string ToString() => "Scoring request";
}
