/*
 * Ends buffer overflow for a BufferOverflowRequest by moving every hand entry back into the patch
 * deck and emptying the hand, then queuing a return to the improve phase.
 */
using System.Collections.Generic;
using FenveTro.Game.GameState;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Execution.Commands
{
    public sealed record StopBufferOverflowCommand(System.Guid RequestId) : Command(RequestId, [typeof(BufferOverflowRequest)])
    {
        protected override void CreateIntents(CoreLoop coreLoop, List<Intent> intents)
        {
            coreLoop.PatchDeck.AddRange(coreLoop.Hand);
            // Clearing after AddRange puts each entry in the deck once and removes it from the
            // hand.
            coreLoop.Hand.Clear();
            intents.Add(new NextPhase(ERunPhase.Improve));
        }

        public override string ToString()
        {
            return "Stop buffer overflow command";
        }
    }
}
