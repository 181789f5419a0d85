/*
 * Glitch card that queues one ModifyCard intent for each card in the patch deck, each adding its
 * modifier to that card temporarily. The tooltip text and tooltip modifier describe the same
 * effect.
 */
using System.Linq;
using FenveTro.Game.Board;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Cards.Glitches;

public abstract record ModifyInstructionsTemporarily(EModifierId Modifier, ECard Id) : GlitchCard(Id)
{
    public override void CreateIntents(Cell avatarCell, GameState.CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        // A deck of 12 cards yields 12 intents, and an empty deck adds none.
        intents.AddRange(coreLoop.PatchDeck.Select(victim => new ModifyCard(victim, Modifier, EModifierDuration.Temporary, ECardLocation.Deck)));
    }

    public override string ToolTip => $"Adds {Modifier} to all instructions, temporarily.";
    
    public override Modifier[] TooltipModifiers => [
        ModifyCard.Create(Modifier, EModifierDuration.Temporary),
    ];
}
