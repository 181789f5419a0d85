/*
 * Defines an uncommon patch card that moves the avatar forward one cell in its facing direction,
 * ignoring blocked areas, by queuing a single Move intent.
 */
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Execution.Results;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Fly forward 1 cell, ignoring blocked areas 
/// </summary>
public record FlyingDisk : PatchCard
{
    public FlyingDisk() : base(
        ECard.FlyingDisk,
        Balancing.Instance.FlyingDiskCost,
        Balancing.Instance.CardPlayEnergyCost,
        ERarity.Uncommon)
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
        // Direction is taken from the avatar when the intent is created; Jump builds the same
        // intent with 2 instead of 1 as the last argument.
        intents.Add(new Intents.Move(
            avatarCell, 
            this,
            avatar.Direction,
            true,
            1));
    }

    /// <inheritdoc />
    public override string ToolTip => "Fly forward 1 cell, ignoring blocked areas";
}
