/*
 * Patch card whose only effect is a rest intent on the avatar's cell, restoring
 * CardNoOpEnergyReplenish energy.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Cards.Patches;

public sealed record NoOp : PatchCard
{
    /// <summary>
    /// Shop cost comes from InteractCost and play cost is 0, so playing it spends no energy.
    /// </summary>
    public NoOp() : base(ECard.NoOp, Balancing.Instance.InteractCost, 0, ERarity.Common) { }

    protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        intents.Add(new FenveTro.Game.Intents.Rest(avatarCell, Balancing.Instance.CardNoOpEnergyReplenish));
    }

    public override string ToolTip => $"Take a break, do nothing. Restore {Balancing.Instance.CardNoOpEnergyReplenish} energy.";
}
