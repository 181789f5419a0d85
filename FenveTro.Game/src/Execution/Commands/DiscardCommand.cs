/*
 * During program execution, discards hand cards chosen by index and charges DiscardEnergyCost for
 * each index given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands;

public sealed record DiscardCommand(Guid RequestId, params int[] Indices) : Command(RequestId, typeof(ExecuteProgramRequest))
{
    protected override void CreateIntents(
        CoreLoop coreLoop,
        List<Intent> intents)
    {
        // Out-of-range indices are dropped from the cards but still counted in the cost. With a
        // hand of 4, Indices [1, 9] discards one card yet charges 2 × DiscardEnergyCost; a
        // repeated index selects the same card twice.
        intents.Add(new Discard(
            Indices.Where(i => i >= 0 && i < coreLoop.Hand.Count)
                .Select(i => coreLoop.Hand[i]).ToArray(),
            Indices.Length * Balancing.Instance.DiscardEnergyCost));
    }
    
    public override string ToString() =>
        "Discard cards command " + string.Join(", ", Indices);
}
