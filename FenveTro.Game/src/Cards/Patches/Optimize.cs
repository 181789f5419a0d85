/*
 * Applies the Optimized modifier temporarily to every later tape card through ModifyCardBase.
 */
using FenveTro.Game.Data;

namespace FenveTro.Game.Cards.Patches;

public sealed record Optimize : ModifyCardBase
{
    public Optimize() : base(ECard.Optimize, Balancing.Instance.OptimizeCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Magic, EModifierId.Optimized) { }
}
