/*
 * Defines a common patch card that queues one Interact intent aimed at the cell the avatar faces;
 * it reads no tape or board state itself.
 */
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Execution.Results;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Interact with the forward cell 
/// </summary>
public record Interact : PatchCard
{
    public Interact() : base(
        ECard.Interact,
        Balancing.Instance.InteractCost,
        Balancing.Instance.CardPlayEnergyCost,
        ERarity.Common)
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
        // Fully qualified to reach the intent type, which shares this card's name.
        intents.Add(new Intents.Interact(
            avatarCell, 
            this,
            avatar.Direction));
    }

    /// <inheritdoc />
    public override string ToolTip => "Interact with the forward cell";
}
