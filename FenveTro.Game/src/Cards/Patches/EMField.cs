/*
 * Defines an uncommon patch card that makes the instructions after it on the tape immune to the
 * Corrupt modifier. It finds itself on the core loop's tape and queues one ImmunizeCard intent per
 * later card, using a Temporary duration rather than the ShortTerm used by the Unreliable and
 * RaceCondition patches.
 */
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Execution.Results;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Instructions on tape become #Immune to the effects of corrupt
/// </summary>
public record EMField : PatchCard
{
    public EMField() : base(
        ECard.EMField,
        Balancing.Instance.EMFieldCost,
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
        
        // If it is absent from the tape, it adds a NotFound result and stops.
        if (index < 0)
        {
            results.Add(new InvalidInstructionResult(
                requestId, 
                EInvalidReason.NotFound, 
                this, 
                avatarCell));
            return;
        }

        // With this card last on the tape, the loop body never runs.
        for (int i = index + 1; i < tape.Count; i++)
        {
            intents.Add(new ImmunizeCard(
                this, 
                tape[i], 
                EModifierId.Corrupt, 
                EModifierDuration.Temporary,
                true));
        }
    }

    /// <inheritdoc />
    public override string ToolTip => "Instructions on tape become #Immune to the effects of corrupt";

    /// <inheritdoc />
    public override Modifier[] TooltipModifiers => [new CorruptCardModifier(EModifierDuration.Temporary)];
}
