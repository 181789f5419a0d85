using FenveTro.Game.Cards;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents;

/// <summary>
/// Moves a card from the shop, for its shop cost, or from the Cosmic Rays booster, for free, into the
/// patch deck.
/// </summary>
public class BuyPatch(Card card, bool fromBoosterPack) : CardIntent(card, fromBoosterPack ? 0 : card.ShopCost) {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        var offer = fromBoosterPack ? coreLoop.BoosterPack : coreLoop.Shop;
        offer.Remove(Card);
        coreLoop.PatchDeck.Add(Card);

        results.Add(new ShopResult(requestId, offer.ToArray()));
        results.Add(new DeckResult(requestId, coreLoop.PatchDeck.ToArray()));

        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) &&
        coreLoop.RunPhase == (fromBoosterPack ? ERunPhase.Gamble : ERunPhase.Improve) &&
        (fromBoosterPack ? coreLoop.BoosterPack : coreLoop.Shop).Contains(Card);

    public override bool Immune => true;

    public override string ToString() => $"Buy {Card.Name}, {base.ToString()}";
}
