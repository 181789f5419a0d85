using System;
using System.Collections.Generic;
using System.Linq;
using FenveTro.Game.Board;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Cards;

public record Card(
    ECard Id,
    ECardType CardType,
    ERarity Rarity,
    int ShopCost,
    int BasePlayCost) : Entity
{
    public Card DeepClone()
    {
        // Needs a public parameterless constructor on the runtime type. The positional Card itself
        // has none, so only subclasses that declare one can be cloned this way.
        var clone = (Card) Activator.CreateInstance(this.GetType())!;
        // The clone keeps the current, possibly changed, cost and the same CardId, so both copies
        // identify as one card. Modifiers are cloned, not shared.
        clone.PlayCost = PlayCost;
        clone.CardId = CardId;

        foreach (var mod in Modifiers)
            clone.AddModifier(mod.DeepClone(), []);

        return clone;
    }

    public virtual void CreateIntents(
        Cell avatarCell, 
        CoreLoop coreLoop, 
        Guid requestId, 
        List<Intent> intents, 
        List<Result> results)
    {
        // A zero or negative cost adds no cost intent, so such a card is played for free.
        if (PlayCost > 0)
            intents.Add(new CardCostIntent(this, PlayCost));
    }
    
    /// <summary>
    /// Starts at BasePlayCost but can be changed later. DeepClone carries the changed value.
    /// </summary>
    public int PlayCost { get; set; } = BasePlayCost;
    public virtual string Name => Id.ToString();
    public virtual string ToolTip => Name;

    public sealed override string ToString() => $"{Id}" + base.ToString();
    
    /// <summary>
    /// Returns the hand space occupied.
    /// </summary>
    public int OccupiedSpace => Modifiers.Any(m => m.Id == EModifierId.Efficient) ? 0 : 1;

    /// <summary>
    /// A GUID used to identify this card.
    /// </summary>
    public Guid CardId { get; private set; } = Guid.NewGuid();
    
    /// <summary>
    /// A list of extra modifiers used for the tooltip, that aren't part of this card.
    /// </summary>
    public virtual Modifier[] TooltipModifiers => Array.Empty<Modifier>();
}
