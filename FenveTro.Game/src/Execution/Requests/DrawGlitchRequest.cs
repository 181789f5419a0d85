/*
 * Builds a glitch-draw request that carries the glitch deck card at the core loop's NextGlitch
 * index.
 */
using FenveTro.Game.Cards;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Execution.Requests;

public sealed record DrawGlitchRequest(
    Guid RequestId,
    Card Card
) : Request(RequestId)
{
    public static DrawGlitchRequest Create(CoreLoop coreLoop) => new(
        Guid.NewGuid(),
        coreLoop.GlitchDeck[coreLoop.NextGlitch]
    );

    public override string ToString() => $"Draw glitch request: {Card}";
}
