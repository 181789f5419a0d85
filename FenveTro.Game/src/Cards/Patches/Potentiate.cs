/*
 * Applies the Effective modifier temporarily to every later tape card through ModifyCardBase.
 */
using FenveTro.Game.Data;

namespace FenveTro.Game.Cards.Patches;

public sealed record Potentiate : ModifyCardBase
{
    public Potentiate() : base(ECard.Potentiate, Balancing.Instance.PotentiateCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Magic, EModifierId.Effective) { }
}
