/*
 * Base for the game's actions: it holds an energy cost plus a set of debuffing modifiers, and its
 * Run charges that cost after subclasses apply their own effects and call it.
 */
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Intents;

public abstract class Intent {
    public int EnergyCost { get; set; }
    
    public HashSet<Modifier> DebuffSources { get; }

    public virtual bool Immune => false;

    protected Intent(int energyCost = 0) {
        EnergyCost = energyCost;
        DebuffSources = [];
    }

    public virtual void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        if (EnergyCost == 0) return;
        
        coreLoop.Currency.Energy -= EnergyCost;
        results.Add(new CurrencyResult(requestId, coreLoop.Currency));
    }

    /// <summary>
    /// A non-empty DebuffSources blocks the intent. A negative cost needs no energy: cost -2 only
    /// checks Energy &lt; 0, and Run then adds 2 to Energy.
    /// </summary>
    public virtual bool IsValid(CoreLoop coreLoop) => DebuffSources.Count == 0 && !(coreLoop.Currency.Energy < Math.Max(0, EnergyCost));

    public override string ToString() => $"Costs {EnergyCost}" + (DebuffSources.Count > 0 ? $", debuffed" : "");
}
