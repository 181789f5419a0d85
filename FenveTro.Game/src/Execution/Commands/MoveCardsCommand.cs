/*
 * Rearranges cards between hand and tape from two lists of card ids. The ids are resolved to
 * cards, and the resulting hand and tape arrays are passed to MoveCards in the requested order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenveTro.Game.Cards;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands;

public sealed record MoveCardsCommand(Guid RequestId, Guid[] Hand, Guid[] Tape) : Command(RequestId, typeof(ExecuteProgramRequest))
{
    protected override void CreateIntents(
        CoreLoop coreLoop,
        List<Intent> intents)
    {
        // Hand and tape are merged into one lookup; ToDictionary throws ArgumentException if two
        // distinct cards share a CardId.
        Dictionary<Guid, Card> idToCard =
            coreLoop.Hand.Union(coreLoop.Tape).ToDictionary(c => c.CardId);
        
        List<Card> hand = new();
        List<Card> tape = new();
        // Unknown ids are skipped, so a card named in neither list is absent from the intent, and
        // an id listed twice adds its card twice.
        foreach (var g in Hand)
            if (idToCard.TryGetValue(g, out var card))
                hand.Add(card);
        foreach (var g in Tape)
            if (idToCard.TryGetValue(g, out var card))
                tape.Add(card);
        
        intents.Add(new MoveCards(hand.ToArray(), tape.ToArray()));
    }
    
    public override string ToString() =>
        "Move cards command: hand=" + string.Join(", ", Hand.Select(c => c.ToString())) + "; tape=" +
        string.Join(", ", Tape.Select(c => c.ToString()));
}
