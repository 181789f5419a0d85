/*
 * Answers a glitch-draw request by queuing three intents: accept the glitch at the current deck
 * position, advance that position, and move the run into the Improve phase.
 */
using System;
using System.Collections.Generic;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands;

public sealed record AcceptCardCommand(Guid RequestId) : Command(RequestId, typeof(DrawGlitchRequest))
{
    protected override void CreateIntents(
        CoreLoop coreLoop,
        List<Intent> intents)
    {
        // The deck is indexed with NextGlitch before the NextGlitch intent is queued, so the
        // accepted card is the one at the current position.
        intents.Add(new AcceptGlitch(coreLoop.GlitchDeck[coreLoop.NextGlitch]));
        intents.Add(new NextGlitch());
        intents.Add(new NextPhase(ERunPhase.Improve));
    }
    
    public override string ToString() =>
        "Accept card command";
}
