/*
 * Base for patch cards that apply their Modifier temporarily to every card after them on the tape.
 * Subclasses pass only an id, costs, rarity and the modifier. CreateIntents finds this card on the
 * tape and adds one intent for each later card.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Cards.Patches;

public abstract record ModifyCardBase : PatchCard
{
    protected ModifyCardBase(ECard Id, int ShopCost, int PlayCost, ERarity Rarity, EModifierId Modifier)
        : base(Id, ShopCost, PlayCost, Rarity) => this.Modifier = Modifier;

    public EModifierId Modifier { get; init; }

    protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        var index = coreLoop.Tape.IndexOf(this);
        // A card that is not on the tape reports NotFound and adds no intents.
        if (index < 0)
        {
            results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NotFound, this, null));
            return;
        }

        // If this card carries a corrupt modifier with no debuff sources, each later card gets an
        // ImmunizeCard intent instead of ModifyCard.
        var hasCorrupt = Modifiers.Any(m => m is CorruptModifierBase { DebuffSources.Count: 0 });

        // The loop starts after this card, so a last card adds nothing; at index 2 of a five-card
        // tape, cards 3 and 4 get intents.
        for (var i = index + 1; i < coreLoop.Tape.Count; i++)
        {
            var card = coreLoop.Tape[i];
            if (hasCorrupt) intents.Add(new ImmunizeCard(this, card, Modifier, EModifierDuration.Temporary, false));
            else intents.Add(new ModifyCard(card, Modifier, EModifierDuration.Temporary, ECardLocation.Tape));
        }
    }

    public override string ToolTip => $"All following instructions in tape become {Modifier} temporarily";
    public override Modifier[] TooltipModifiers => [ModifyCard.Create(Modifier, EModifierDuration.Temporary)];
}
