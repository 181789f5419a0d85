/*
 * Buys patches by index, from the booster pack while gambling and from the shop otherwise. A
 * gamble purchase also moves the run to Improve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands;

public sealed record BuyCardsCommand(Guid RequestId, params int[] Cards) : Command(RequestId, typeof(ImproveRequest), typeof(GambleRequest))
{
    protected override void CreateIntents(
        CoreLoop coreLoop,
        List<Intent> intents)
    {
        // The phase is read once, so every index in Cards is taken from the same source.
        bool isGambling = coreLoop.RunPhase == ERunPhase.Gamble;
        foreach (var cardIndex in Cards)
        {
            // Negative and too-large indices are skipped rather than rejected. For example, with a
            // shop of 3, Cards [0, 5, -1] yields a single BuyPatch for shop slot 0.
            if (cardIndex < 0)
                continue;
            if (isGambling)
            {
                if (cardIndex < coreLoop.BoosterPack.Count)
                    intents.Add(new BuyPatch(coreLoop.BoosterPack[cardIndex], true));
            }
            else
            {
                if (cardIndex < coreLoop.Shop.Count)
                    intents.Add(new BuyPatch(coreLoop.Shop[cardIndex], false));
            }
        }

        // Only gambling ends its phase here; a shop purchase adds no phase change.
        if (coreLoop.RunPhase == ERunPhase.Gamble)
            intents.Add(new NextPhase(ERunPhase.Improve));
    }

    public override string ToString() =>
        "Buy cards command " + string.Join(", ", Cards.Select(c => c.ToString()));
}
