using FenveTro.Game.Cards;

namespace FenveTro.Game.Intents;

/// <summary>
/// An intent about one card: its cost, or a change to it. The modifier stack reports this card when
/// the intent cannot run.
/// </summary>
public abstract class CardIntent(Card card, int energyCost = 0) : Intent(energyCost) {
    public Card Card { get; } = card;
}
