/*
 * Moves the run from Improve into the Gamble phase once and fills the booster pack with a fresh
 * patch deck. Clearing CanGamble first makes IsValid reject any later entry.
 */
using FenveTro.Game.Data;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents;

public class EnterGamble(int energyCost) : Intent(energyCost) {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        coreLoop.CanGamble = false;
        
        // Random is passed by ref, so drawing this deck advances the loop's shared generator and
        // changes what later random draws produce.
        var patches = CoreLoop.CreatePatchDeck(ref coreLoop.Random, coreLoop.Difficulty, Balancing.Instance.GambleBoosterSize, true);
        coreLoop.BoosterPack = [..patches];

        coreLoop.RunPhase = ERunPhase.Gamble;
        
        results.Add(new NoMoreGamblingResult(requestId));
        results.Add(new RunPhaseResult(requestId, coreLoop.RunPhase));
        
        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && coreLoop.CanGamble && coreLoop.RunPhase == ERunPhase.Improve;

    public override bool Immune => true;

    public override string ToString() => $"Enter gamble, {base.ToString()}";
}
