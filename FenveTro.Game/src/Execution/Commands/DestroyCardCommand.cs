/*
 * Turns a hand index into two intents, destroying that card and then moving the run to the Improve
 * phase; it answers only a BufferOverflowRequest, and the base Command feeds these intents through
 * its modifier stack.
 */
using System;
using System.Collections.Generic;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands;

public sealed record DestroyCardCommand(Guid RequestId, int handIndex) : Command(RequestId, typeof(BufferOverflowRequest))
{
    protected override void CreateIntents(
        CoreLoop coreLoop,
        List<Intent> intents)
    {
        // An out-of-range index adds no intents at all, not even the phase change.
        if (handIndex < 0 || handIndex >= coreLoop.Hand.Count)
            return;
        intents.Add(new DestroyCard(coreLoop.Hand[handIndex]));
        intents.Add(new NextPhase(ERunPhase.Improve));
    }
    
    public override string ToString() =>
        $"Destroy card command {handIndex}";
}
