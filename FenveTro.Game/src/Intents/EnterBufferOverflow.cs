/*
 * Moves the run from the Improve phase into BufferOverflow, and allows this only once. Run clears
 * CanBufferOverflow, which IsValid requires, so any later entry is rejected. It then reports that
 * change and the new phase before base.Run charges the energy cost.
 */
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents;

public class EnterBufferOverflow(int energyCost) : Intent(energyCost) {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        coreLoop.CanBufferOverflow = false;
        coreLoop.RunPhase = ERunPhase.BufferOverflow;
        
        results.Add(new NoMoreBufferOverflowResult(requestId));
        results.Add(new RunPhaseResult(requestId, coreLoop.RunPhase));
        
        base.Run(requestId, coreLoop, newIntents, results);
    }
    
    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && coreLoop.CanBufferOverflow && coreLoop.RunPhase == ERunPhase.Improve;

    public override bool Immune => true;

    public override string ToString() => $"Enter buffer overflow, {base.ToString()}";
}
