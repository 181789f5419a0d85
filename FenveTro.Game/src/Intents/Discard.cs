using FenveTro.Game.Cards;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents;

/// <summary>
/// Discards the given hand cards for the energy cost and refills the hand from the deck.
/// </summary>
public class Discard(Card[] cards, int energyCost) : Intent(energyCost) {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        foreach (var card in cards) {
            coreLoop.Hand.Remove(card);
            coreLoop.Discard.Add(card);
        }
        coreLoop.DrawHand();

        results.Add(new HandResult(requestId, coreLoop.Hand.ToArray()));
        results.Add(new DiscardResult(requestId, coreLoop.Discard.ToArray()));
        results.Add(new DeckResult(requestId, coreLoop.PatchDeck.ToArray()));

        base.Run(requestId, coreLoop, newIntents, results);
    }

    /// <summary>
    /// Needs at least one card, all of them in the hand.
    /// </summary>
    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && coreLoop.RunPhase == ERunPhase.ExecuteProgram &&
        cards.Length > 0 && cards.All(coreLoop.Hand.Contains);

    public override bool Immune => true;

    public override string ToString() => $"Discard {string.Join(", ", cards.Select(c => c.Name))}, {base.ToString()}";
}
