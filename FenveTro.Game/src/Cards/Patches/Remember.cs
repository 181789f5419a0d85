/*
 * Patch card that adds one to the fifth Currency component through a ModifyCurrency intent, which
 * the summary calls a permanent tape point.
 */
using FenveTro.Game.Data;
using FenveTro.Game.Board;
using FenveTro.Game.Intents;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Adds one permanent tape point.
/// </summary>
public sealed record Remember : PatchCard
{
    public Remember() : base(ECard.Remember, Balancing.Instance.RememberCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Rare) { }

    protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        // Only the fifth argument is 1; Reason sets the sixth, so swapping the positions would
        // swap the two cards' effects.
        intents.Add(new ModifyCurrency(new Currency(0, 0, 0, 0, 1, 0)));
    }

    public override string ToolTip => "Increases tape length, permanently.";
}
