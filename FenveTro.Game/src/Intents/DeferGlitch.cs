using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents;

/// <summary>
/// Puts the drawn glitch off for its energy cost; each defer makes the next one dearer.
/// </summary>
public class DeferGlitch(int energyCost) : Intent(energyCost) {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        coreLoop.DeferGlitchCount++;

        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && coreLoop.RunPhase == ERunPhase.DrawGlitch;

    public override bool Immune => true;

    public override string ToString() => $"Defer glitch, {base.ToString()}";
}
