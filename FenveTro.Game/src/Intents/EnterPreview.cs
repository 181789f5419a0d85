/*
 * Starts a preview round by reshuffling, drawing a hand, resetting the program count from the
 * robot and emptying the tape, then reports hand, tape and deck.
 */
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents;

public class EnterPreview : Intent {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        coreLoop.ShuffleDeck();
        coreLoop.DrawHand();
        coreLoop.ProgramCount = coreLoop.Robot.ProgramCount;
        coreLoop.Tape.Clear();
        
        // ToArray gives each result its own array, unaffected by later changes to these
        // collections.
        results.Add(new HandResult(requestId, coreLoop.Hand.ToArray()));
        results.Add(new TapeResult(requestId, coreLoop.Tape.ToArray()));
        results.Add(new DeckResult(requestId, coreLoop.PatchDeck.ToArray()));
        
        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool Immune => true;

    public override string ToString() => $"Enter preview, {base.ToString()}";
}
