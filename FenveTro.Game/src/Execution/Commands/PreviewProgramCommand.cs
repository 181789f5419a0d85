/*
 * Command tied to an ImproveRequest that queues two intents in order: a phase change to
 * ExecuteProgram, then EnterPreview, so preview mode is requested after the phase switch.
 */
using System.Collections.Generic;
using FenveTro.Game.GameState;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands
{
    public sealed record PreviewProgramCommand(System.Guid RequestId) : Command(RequestId, [typeof(ImproveRequest)])
    {
        protected override void CreateIntents(CoreLoop coreLoop, List<Intent> intents)
        {
            intents.Add(new NextPhase(ERunPhase.ExecuteProgram));
            intents.Add(new EnterPreview());
        }

        public override string ToString()
        {
            return "Preview program command";
        }
    }
}
