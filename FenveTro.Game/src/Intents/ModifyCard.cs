/*
 * Attaches a card modifier chosen from Corrupt through Persistent and reports the card with the
 * location given by the caller. Create is the public static factory that maps each id to its
 * modifier class.
 */
using FenveTro.Game.Cards;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Intents;

public class ModifyCard(Card card, EModifierId modifierId, EModifierDuration duration, ECardLocation location) : CardIntent(card) {
    public EModifierId ModifierId { get; set; } = modifierId;
    public EModifierDuration Duration { get; set; } = duration;

    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        Card.AddModifier(Create(ModifierId, Duration), newIntents);
        // The result takes DeepClone after AddModifier, so it shows the card with the new
        // modifier.
        results.Add(new ModifyCardResult(requestId, Card.DeepClone(), ModifierId, location));
        
        base.Run(requestId, coreLoop, newIntents, results);
    }
    
    /// <summary>
    /// The range test relies on enum order: it admits every id between Corrupt and Persistent, so
    /// any id added in that span needs a Create case, or Run throws. A card that already carries
    /// that id is rejected.
    /// </summary>
    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && ModifierId is >= EModifierId.Corrupt and <= EModifierId.Persistent && Card.Modifiers.All(m => m.Id != ModifierId);

    public static Modifier Create(EModifierId id, EModifierDuration duration) {
        return id switch {
            EModifierId.Corrupt => new CorruptCardModifier(duration),
            EModifierId.Unreliable => new UnreliableCardModifier(duration),
            EModifierId.RaceCondition => new RaceConditionModifier(duration),
            EModifierId.Throttled => new ThrottledModifier(duration),
            EModifierId.Effective => new EffectiveModifier(duration),
            EModifierId.Optimized => new OptimizedModifier(duration),
            EModifierId.Efficient => new EfficientModifier(duration),
            EModifierId.Persistent => new PersistentModifier(duration),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    public override string ToString() => $"Modify {Card.Name} with {ModifierId}, {Duration}, {base.ToString()}";
}
