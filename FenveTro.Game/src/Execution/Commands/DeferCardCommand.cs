/*
 * Answers a glitch-draw request by deferring the current glitch instead of accepting it. The
 * energy cost comes from Balancing, keyed on DeferGlitchCount, and the command then advances the
 * deck and moves to Improve.
 */
using System;
using System.Collections.Generic;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands;

public sealed record DeferCardCommand(Guid RequestId) : Command(RequestId, typeof(DrawGlitchRequest))
{
    protected override void CreateIntents(
        CoreLoop coreLoop,
        List<Intent> intents)
    {
        intents.Add(new DeferGlitch(
            Balancing.Instance.GetDeferGlitchEnergyCost(coreLoop.DeferGlitchCount)));
        // These two trailing intents match AcceptCardCommand's.
        intents.Add(new NextGlitch());
        intents.Add(new NextPhase(ERunPhase.Improve));
    }
    
    public override string ToString() =>
        "Defer card command";
}
