/*
 * Pairs a card with an energy cost as an intent, passing both unchanged to the CardIntent
 * constructor.
 */
using FenveTro.Game.Cards;

namespace FenveTro.Game.Intents
{
    public class CardCostIntent : CardIntent
    {
        public CardCostIntent(Card card, int energyCost) : base(card, energyCost)
        {
        }

        /// <summary>
        /// Prefixes the card's name to the base text.
        /// </summary>
        public override string ToString() => $"Card cost for {Card.Name}, {base.ToString()}";
    }
}
