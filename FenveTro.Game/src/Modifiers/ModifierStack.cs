using System.Diagnostics;
using System.Runtime.InteropServices;
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Modifiers;

/// <summary>
/// The entities whose modifiers act on a batch of intents: robot at the bottom, then the avatar's
/// cell and, while a card runs, that card on top.
/// </summary>
public class ModifierStack : Stack<Entity>
{
    public void Execute(Guid requestId, CoreLoop coreLoop, List<Intent> intents, List<Result> results, bool force, bool verbose)
    {
        // A card's immunity takes effect before anything else of that card acts.
        foreach (var entity in this)
            foreach (var immunity in entity.Modifiers.OfType<GlobalImmunityModifier>())
                immunity.Apply(entity);

        // An instruction is the card on top: each unreliable modifier rolls once for all of it,
        // follow-ups included, and fails nothing outside an instruction.
        var instruction = Peek() as Card;
        var unreliable = ActiveModifiers().Select(a => a.Modifier).OfType<UnreliableModifierBase>().ToArray();
        foreach (var modifier in unreliable)
            modifier.Roll(instruction, coreLoop);

        Run(requestId, coreLoop, intents, results, force, verbose);

        foreach (var modifier in unreliable)
            modifier.Roll(null, coreLoop);
    }

    /// <summary>
    /// Before hooks, then the batch in order until an intent is invalid, then After hooks; what the
    /// hooks and the intents queue goes through the same steps. A card modification whose card
    /// already has that modifier is passed over, so an effect on many cards still reaches the rest.
    /// </summary>
    private void Run(Guid requestId, CoreLoop coreLoop, List<Intent> intents, List<Result> results, bool force, bool verbose)
    {
        if (intents.Count == 0)
            return;

        List<Intent> before = [];
        foreach (var (owner, modifier) in ActiveModifiers())
            modifier.Before(requestId, CollectionsMarshal.AsSpan(intents), coreLoop, owner, before, results);
        Run(requestId, coreLoop, before, results, force, verbose);

        List<Intent> followUps = [];
        foreach (var intent in intents)
        {
            if (intent is ModifyCard modify && modify.Card.Modifiers.Any(m => m.Id == modify.ModifierId))
                continue;

            if (!force && !intent.IsValid(coreLoop))
            {
                var reason = coreLoop.Currency.Energy < Math.Max(0, intent.EnergyCost) ? EInvalidReason.NoEnergy : EInvalidReason.Invalid;
                results.Add(new InvalidInstructionResult(requestId, reason, (intent as CardIntent)?.Card, this.OfType<Cell>().FirstOrDefault()));
                return;
            }

            if (verbose)
                Trace.WriteLine(intent);
            intent.Run(requestId, coreLoop, followUps, results);
        }

        foreach (var (owner, modifier) in ActiveModifiers())
            modifier.After(requestId, CollectionsMarshal.AsSpan(intents), coreLoop, owner, followUps, results);
        Run(requestId, coreLoop, followUps, results, force, verbose);
    }

    /// <summary>
    /// Top of the stack first and, within an entity, the highest priority (last added) first. A
    /// modifier with a debuff source does nothing.
    /// </summary>
    private (Entity Owner, Modifier Modifier)[] ActiveModifiers() =>
        this.SelectMany(e => e.Modifiers.Reverse().Where(m => m.DebuffSources.Count == 0).Select(m => (e, m))).ToArray();
}
