/*
 * Applies the Persistent modifier temporarily to every later tape card through ModifyCardBase.
 */
using FenveTro.Game.Data;

namespace FenveTro.Game.Cards.Patches;

public sealed record Persist : ModifyCardBase
{
    public Persist() : base(ECard.Persist, Balancing.Instance.PersistCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Magic, EModifierId.Persistent) { }
}
