/*
 * Switches the run phase to a fixed target and reports it. IsValid rejects a switch to the phase
 * already current, so a repeated request fails instead of emitting a duplicate RunPhaseResult.
 */
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using System;
using System.Collections.Generic;

namespace FenveTro.Game.Intents
{
    public class NextPhase : Intent
    {
        public NextPhase(ERunPhase phase) : base(0)
        {
            Phase = phase;
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            coreLoop.RunPhase = Phase;

            results.Add(new RunPhaseResult(requestId, coreLoop.RunPhase));

            base.Run(requestId, coreLoop, newIntents, results);
        }

        public override bool IsValid(CoreLoop coreLoop)
        {
            if (!base.IsValid(coreLoop))
                return false;

            // Requesting the current phase is invalid.
            if (coreLoop.RunPhase == Phase)
                return false;

            return true;
        }

        public override bool Immune => true;

        public ERunPhase Phase { get; }

        public override string ToString()
        {
            return $"Next phase: {Phase}, " + base.ToString();
        }
    }
}
