using FenveTro.Game.Cards;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Intents;

/// <summary>
/// Plays the drawn glitch: its own intents are queued and run after this batch, from the avatar's
/// cell.
/// </summary>
public class AcceptGlitch(Card glitch) : Intent {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        results.Add(new RunCardResult(requestId, glitch));
        var avatarCell = coreLoop.Board.Cells.Single(c => c.Poi is Avatar);
        glitch.CreateIntents(avatarCell, coreLoop, requestId, newIntents, results);

        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && coreLoop.RunPhase == ERunPhase.DrawGlitch;

    public override bool Immune => true;

    public override string ToString() => $"Accept glitch {glitch.Name}, {base.ToString()}";
}
