/*
 * Adds or withdraws one immunity entry on a card through a GlobalImmunityModifier that holds
 * (source, modifier id) pairs. With DebuffState true the pair is appended, and the modifier is
 * created when the card has none. With it false, one matching entry is removed and an emptied
 * modifier is dropped. Either way the card is reported as changed by GlobalImmunity on the tape.
 */
using FenveTro.Game.Cards;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Intents;

public class ImmunizeCard(Card source, Card target, EModifierId modifierId, EModifierDuration duration, bool canCorrupt = true) : CardIntent(target) {
    public EModifierId ModifierId { get; set; } = modifierId;
    public bool DebuffState { get; set; } = true; // If script debuff modifiers immunize or not
    public bool CanCorrupt { get; set; } = canCorrupt;
    public EModifierDuration Duration { get; set; } = duration;

    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        if (DebuffState) {
            if (Card.Modifiers.OfType<GlobalImmunityModifier>().FirstOrDefault() is { } existingModifier) {
                // A pair already present for the same id and source is not added twice, and
                // Duration only matters when a new modifier is created.
                if (!existingModifier.Modifiers.Any(m => m.Id == ModifierId && m.Source == source)) existingModifier.Modifiers.Add((source, ModifierId));
            } else {
                var modifier = new GlobalImmunityModifier(Duration);
                modifier.Modifiers.Add((source, ModifierId));
                Card.InsertModifier(modifier, newIntents);
            }
        } else {
            // Iterates a ToArray copy so that removing a modifier inside the loop does not alter
            // the collection being enumerated.
            foreach (var cardModifier in Card.Modifiers.ToArray()) {
                if (cardModifier is not GlobalImmunityModifier immunityModifier) continue;
                    
                // Scans from the end, ignores the source and stops at the first hit: with
                // [(A,Corrupt),(B,Unreliable),(C,Corrupt)] and Corrupt, only (C,Corrupt) is
                // removed.
                for (var i = immunityModifier.Modifiers.Count - 1; i >= 0; i--) {
                    if (immunityModifier.Modifiers[i].Id != ModifierId) continue;
                    
                    immunityModifier.Modifiers.RemoveAt(i);
                    break;
                }

                if (immunityModifier.Modifiers.Count == 0) {
                    Card.RemoveModifier(cardModifier, newIntents);
                }
            }
        }
        
        results.Add(new ModifyCardResult(requestId, Card.DeepClone(), EModifierId.GlobalImmunity, ECardLocation.Tape));
        
        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && ModifierId is >= EModifierId._Invalid and <= EModifierId.Persistent;

    public override string ToString() => $"Immunize {Card.Name} from {source.Name} against {ModifierId}, {Duration}, {nameof(DebuffState)}={DebuffState}, {nameof(CanCorrupt)}={CanCorrupt}, {base.ToString()}";
}
