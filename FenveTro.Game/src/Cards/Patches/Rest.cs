/*
 * Patch card that adds a rest intent on the avatar's cell, restoring CardRestEnergyReplenish
 * energy at no play cost.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Cards.Patches;

public sealed record Rest : PatchCard
{
    /// <summary>
    /// Legendary rarity with its shop cost from RestCost; the play cost of 0 means it spends no
    /// energy.
    /// </summary>
    public Rest() : base(ECard.Rest, Balancing.Instance.RestCost, 0, ERarity.Legendary) { }

    protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        intents.Add(new FenveTro.Game.Intents.Rest(avatarCell, Balancing.Instance.CardRestEnergyReplenish));
    }

    public override string ToolTip => $"Reboot the system and restore {Balancing.Instance.CardRestEnergyReplenish} energy.";
}
