/*
 * Defines an uncommon patch card that heals the cell in front of the avatar by queuing a single
 * DetoxiumPrime intent; unlike the immunity patches it never inspects the tape and never reports
 * an invalid result.
 */
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Execution.Results;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Heals the cell in front 
/// </summary>
public record DetoxiumPrime : PatchCard
{
    public DetoxiumPrime() : base(
        ECard.DetoxiumPrime,
        Balancing.Instance.DetoxiumPrimeCost,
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
        // Fully qualified because this card type shares its name with the intent.
        intents.Add(new Intents.DetoxiumPrime(
            avatarCell, 
            this,
            avatar.Direction));
    }

    /// <inheritdoc />
    public override string Name => "Detoxium Prime";

    /// <inheritdoc />
    public override string ToolTip => "Heals the cell in front";
}
