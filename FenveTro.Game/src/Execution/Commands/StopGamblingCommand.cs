/*
 * Ends gambling for a GambleRequest by queuing only a NextPhase intent back to Improve; unlike
 * stopping buffer overflow, it changes nothing on the core loop itself.
 */
using System.Collections.Generic;
using FenveTro.Game.GameState;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands
{
    public sealed record StopGamblingCommand(System.Guid RequestId) : Command(RequestId, [typeof(GambleRequest)])
    {
        protected override void CreateIntents(CoreLoop coreLoop, List<Intent> intents)
        {
            intents.Add(new NextPhase(ERunPhase.Improve));
        }

        public override string ToString()
        {
            return "Stop gambling command";
        }
    }
}
