/*
 * Queues an EnterBufferOverflow intent for an ImproveRequest, charging the fixed
 * BufferOverflowEnergyCost from Balancing; unlike a reroll, this cost does not depend on any core
 * loop state.
 */
using System.Collections.Generic;
using FenveTro.Game.GameState;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Intents;
using FenveTro.Game.Data;

namespace FenveTro.Game.Execution.Commands
{
    public sealed record StartBufferOverflowCommand(System.Guid RequestId) : Command(RequestId, [typeof(ImproveRequest)])
    {
        protected override void CreateIntents(CoreLoop coreLoop, List<Intent> intents)
        {
            intents.Add(new EnterBufferOverflow(Balancing.Instance.BufferOverflowEnergyCost));
        }

        public override string ToString()
        {
            return "Start buffer overflow command";
        }
    }
}
