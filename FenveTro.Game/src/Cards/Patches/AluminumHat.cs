/*
 * Defines an uncommon patch card that shields the instructions after it on the tape from the
 * Unreliable modifier. Playing it reads the core loop's shared tape, finds this card, and queues
 * one ImmunizeCard intent per later card.
 */
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Execution.Results;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Instructions on tape become #Immune to the effects of unreliable
/// </summary>
public record AluminumHat : PatchCard
{
    public AluminumHat() : base(
        ECard.AluminumHat,
        Balancing.Instance.AluminumHatCost,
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
        List<Card> tape = coreLoop.Tape;
        int index = tape.IndexOf(this);
        
        // Not on the tape: a NotFound result is reported and no intents are queued.
        if (index < 0)
        {
            results.Add(new InvalidInstructionResult(
                requestId, 
                EInvalidReason.NotFound, 
                this, 
                avatarCell));
            return;
        }

        // Only later cards are covered; with five cards and this at index 1, intents target
        // indices 2, 3 and 4, and a card placed last queues none.
        for (int i = index + 1; i < tape.Count; i++)
        {
            intents.Add(new ImmunizeCard(
                this, 
                tape[i], 
                EModifierId.Unreliable, 
                EModifierDuration.ShortTerm,
                true));
        }
    }

    /// <inheritdoc />
    public override string ToolTip => "Instructions on tape become #Immune to the effects of unreliable";

    /// <inheritdoc />
    public override Modifier[] TooltipModifiers => [new UnreliableCardModifier(EModifierDuration.Temporary)];
}
