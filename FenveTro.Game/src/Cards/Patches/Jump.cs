/*
 * Defines a legendary patch card that moves the avatar forward two cells in its facing direction,
 * ignoring blocked areas, through a single Move intent.
 */
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Execution.Results;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Jump forward 2 cells, ignoring blocked areas 
/// </summary>
public record Jump : PatchCard
{
    public Jump() : base(
        ECard.Jump,
        Balancing.Instance.JumpCost,
        Balancing.Instance.CardPlayEnergyCost,
        ERarity.Legendary)
    {
    }

    /// <inheritdoc />
    protected override void CreateIntents(
        Board.Cell avatarCell, 
        Pois.Avatar avatar, 
        CoreLoop coreLoop, 
        Guid requestId,
        List<Intent> intents, 
        List<Result> results)
    {
        // Same intent as FlyingDisk apart from the last argument, 2 instead of 1; no tape lookup
        // or invalid result occurs.
        intents.Add(new Intents.Move(
            avatarCell, 
            this,
            avatar.Direction,
            true,
            2));
    }

    /// <inheritdoc />
    public override string ToolTip => "Interact with the forward cell";
}
