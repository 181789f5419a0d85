using FenveTro.Game.Cards;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents;

/// <summary>
/// Buffer Overflow: the card leaves the run for good and the rest of the hand goes back to the deck.
/// </summary>
public class DestroyCard(Card card) : CardIntent(card) {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        coreLoop.Hand.Remove(Card);
        coreLoop.PatchDeck.AddRange(coreLoop.Hand);
        coreLoop.Hand.Clear();

        results.Add(new HandResult(requestId, coreLoop.Hand.ToArray()));
        results.Add(new DeckResult(requestId, coreLoop.PatchDeck.ToArray()));

        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && coreLoop.RunPhase == ERunPhase.BufferOverflow && coreLoop.Hand.Contains(Card);

    public override bool Immune => true;

    public override string ToString() => $"Destroy {Card.Name}, {base.ToString()}";
}
