/*
 * After scoring, resets the shop and queues a move to the DrawGlitch phase.
 */
using System;
using System.Collections.Generic;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands;

public sealed record NextAssignmentCommand(Guid RequestId) : Command(RequestId, typeof(ScoringRequest))
{
    protected override void CreateIntents(
        CoreLoop coreLoop,
        List<Intent> intents)
    {
        // ResetShop runs on coreLoop directly while intents are built, not through the modifier
        // stack, so it also runs on the preview copy during IsValid and EstimateEnergyCost.
        coreLoop.ResetShop();
        intents.Add(new NextPhase(ERunPhase.DrawGlitch));
    }
    
    public override string ToString() =>
        "Next assignment command";
}
