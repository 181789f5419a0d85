/*
 * Command answering an ExecuteProgramRequest; it queues a single RunProgram intent and reads
 * nothing from the core loop, so it carries no cost or state of its own.
 */
using System.Collections.Generic;
using FenveTro.Game.GameState;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands
{
    public sealed record RunProgramCommand(System.Guid RequestId) : Command(RequestId, [typeof(ExecuteProgramRequest)])
    {
        protected override void CreateIntents(CoreLoop coreLoop, List<Intent> intents)
        {
            intents.Add(new RunProgram());
        }

        public override string ToString()
        {
            return "Run program command";
        }
    }
}
