/*
 * Glitch card that picks one card at random from the patch deck and queues a ModifyCard intent
 * that adds its modifier to that deck card permanently. The tooltip text and tooltip modifier
 * describe the same permanent effect.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Cards.Glitches;

public abstract record ModifyInstructionPermanently(EModifierId Modifier, ECard Id) : GlitchCard(Id)
{
    public override void CreateIntents(Cell avatarCell, GameState.CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        // Random.Next(Count) gives an index from 0 to Count-1, so every deck card is equally
        // likely; the deck must hold at least one card.
        Card victim = coreLoop.PatchDeck[coreLoop.Random.Next(coreLoop.PatchDeck.Count)];
        intents.Add(new ModifyCard(victim, Modifier, EModifierDuration.Permanent, ECardLocation.Deck));
    }
    
    public override string ToolTip => $"Adds {Modifier} to one instruction, permanently.";

    public override Modifier[] TooltipModifiers => [
        ModifyCard.Create(Modifier, EModifierDuration.Permanent),
    ];
}
