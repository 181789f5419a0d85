/*
 * Rerolls the loop's patch deck during the Improve phase, with the given energy cost going to the
 * base constructor. Run emits no result of its own, so any report of the new deck depends on
 * RerollPatchDeck and the base.
 */
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Utils;
using System;
using System.Collections.Generic;

namespace FenveTro.Game.Intents
{
    public class Reroll : Intent
    {
        public Reroll(int energyCost) : base(energyCost)
        {
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            // Reroll is valid only in the Improve phase.
            coreLoop.RerollPatchDeck();

            base.Run(requestId, coreLoop, newIntents, results);
        }

        public override bool IsValid(CoreLoop coreLoop)
        {
            if (!base.IsValid(coreLoop))
                return false;

            return coreLoop.RunPhase == ERunPhase.Improve;
        }

        public override bool Immune => true;

        public override string ToString()
        {
            return "Reroll, " + base.ToString();
        }
    }
}
