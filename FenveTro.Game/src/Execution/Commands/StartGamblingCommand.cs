/*
 * Queues an EnterGamble intent for an ImproveRequest, priced by Balancing's fixed
 * GambleEnergyCost; StopGamblingCommand answers the later GambleRequest and returns to the improve
 * phase.
 */
using System.Collections.Generic;
using FenveTro.Game.GameState;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Intents;
using FenveTro.Game.Data;

namespace FenveTro.Game.Execution.Commands
{
    public sealed record StartGamblingCommand(System.Guid RequestId) : Command(RequestId, [typeof(ImproveRequest)])
    {
        protected override void CreateIntents(CoreLoop coreLoop, List<Intent> intents)
        {
            intents.Add(new EnterGamble(Balancing.Instance.GambleEnergyCost));
        }

        public override string ToString()
        {
            return "Start gambling command";
        }
    }
}
