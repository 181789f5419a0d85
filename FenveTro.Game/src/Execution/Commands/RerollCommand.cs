/*
 * Queues a single Reroll intent for an ImproveRequest, priced by Balancing from the core loop's
 * RerollCount as read when the intents are created, so the cost can vary between rerolls.
 */
using System.Collections.Generic;
using FenveTro.Game.GameState;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Intents;
using FenveTro.Game.Data;

namespace FenveTro.Game.Execution.Commands
{
    public sealed record RerollCommand(System.Guid RequestId) : Command(RequestId, [typeof(ImproveRequest)])
    {
        protected override void CreateIntents(CoreLoop coreLoop, List<Intent> intents)
        {
            intents.Add(new Reroll(Balancing.Instance.GetRerollEnergyCost(coreLoop.RerollCount)));
        }

        public override string ToString()
        {
            return "Reroll command";
        }
    }
}
