/*
 * Patch card that adds one to the sixth Currency component through a ModifyCurrency intent, which
 * the summary calls a permanent hand point.
 */
using FenveTro.Game.Data;
using FenveTro.Game.Board;
using FenveTro.Game.Intents;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Adds one permanent hand point.
/// </summary>
public sealed record Reason : PatchCard
{
    public Reason() : base(ECard.Reason, Balancing.Instance.ReasonCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Rare) { }

    protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        // Only the sixth argument is 1; Remember sets the fifth instead, so the two cards differ
        // only in which component they raise.
        intents.Add(new ModifyCurrency(new Currency(0, 0, 0, 0, 0, 1)));
    }

    public override string ToolTip => "Adds hand size, permanently.";
}
