/*
 * Advances the glitch index through GlitchDeck cyclically and reports the new index; this is
 * allowed only during the DrawGlitch phase.
 */
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using System;
using System.Collections.Generic;

namespace FenveTro.Game.Intents
{
    public class NextGlitch : Intent
    {
        public NextGlitch() : base(0)
        {
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            // The modulo wraps the index: with a deck of 3 cards, index 2 becomes 0. An empty deck
            // makes this a division by zero, which throws.
            coreLoop.NextGlitch = (coreLoop.NextGlitch + 1) % coreLoop.GlitchDeck.Length;

            results.Add(new NextGlitchResult(requestId, coreLoop.NextGlitch));

            base.Run(requestId, coreLoop, newIntents, results);
        }

        public override bool IsValid(CoreLoop coreLoop)
        {
            if (!base.IsValid(coreLoop))
                return false;

            return coreLoop.RunPhase == ERunPhase.DrawGlitch;
        }

        public override bool Immune => true;

        public override string ToString()
        {
            return "Next glitch, " + base.ToString();
        }
    }
}
