/*
 * Defines an uncommon patch card that makes the instructions after it on the tape immune to the
 * RaceCondition modifier for a short-term duration. It locates itself on the core loop's tape and
 * queues an ImmunizeCard intent for each later card.
 */
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Execution.Results;

namespace FenveTro.Game.Cards.Patches;

/// <summary>
/// Instructions on tape become #Immune to the effects of race condition
/// </summary>
public record AtomicClock : PatchCard
{
    public AtomicClock() : base(
        ECard.AtomicClock,
        Balancing.Instance.AtomicClockCost,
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
        // IndexOf uses record value equality and returns the first match, or -1 when there is
        // none.
        int index = tape.IndexOf(this);
        
        if (index < 0)
        {
            results.Add(new InvalidInstructionResult(
                requestId, 
                EInvalidReason.NotFound, 
                this, 
                avatarCell));
            return;
        }

        // Cards before this one are untouched: at index 0 of a three-card tape, indices 1 and 2
        // are immunized.
        for (int i = index + 1; i < tape.Count; i++)
        {
            intents.Add(new ImmunizeCard(
                this, 
                tape[i], 
                EModifierId.RaceCondition, 
                EModifierDuration.ShortTerm,
                true));
        }
    }

    /// <inheritdoc />
    public override string ToolTip => "Instructions on tape become #Immune to the effects of race condition";

    /// <inheritdoc />
    public override Modifier[] TooltipModifiers => [new RaceConditionModifier(EModifierDuration.Temporary)];
}
