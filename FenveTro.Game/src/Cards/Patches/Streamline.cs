/*
 * Patch card that passes its cost, play energy cost, Magic rarity and Efficient modifier to
 * ModifyCardBase.
 */
using FenveTro.Game.Data;
using FenveTro.Game.GameState;


namespace FenveTro.Game.Cards.Patches;

public record Streamline : ModifyCardBase
{
	public Streamline()
		: base(ECard.Streamline, Balancing.Instance.StreamlineCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Magic, EModifierId.Efficient) { }
}
