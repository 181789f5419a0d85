/*
 * Applies a signed delta to all six currency fields at once and reports the resulting currency.
 * IsValid decides whether the delta is allowed.
 */
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents;

public class ModifyCurrency(Currency delta, bool canCorrupt = false) : Intent {
    public Currency Delta { get; set; } = delta;
    public bool CanCorrupt { get; set; } = canCorrupt;

    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        coreLoop.Currency.Energy += Delta.Energy;
        coreLoop.Currency.MaxCarry += Delta.MaxCarry;
        coreLoop.Currency.Carry += Delta.Carry;
        coreLoop.Currency.Delivery += Delta.Delivery;
        coreLoop.Currency.TapeLength += Delta.TapeLength;
        coreLoop.Currency.HandSize += Delta.HandSize;
        
        results.Add(new CurrencyResult(requestId, coreLoop.Currency));
        
        base.Run(requestId, coreLoop, newIntents, results);
    }

    /// <summary>
    /// Every field must stay at or above zero after the delta: Carry 3 with a Carry delta of -4
    /// gives -1 and fails. No energy cost is passed to the base, so it stays 0, and the base check
    /// only tests debuffs and non-negative energy.
    /// </summary>
    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && coreLoop.Currency.Energy + Delta.Energy >= 0 &&         
        coreLoop.Currency.MaxCarry + Delta.MaxCarry >= 0 && 
        coreLoop.Currency.Carry + Delta.Carry >= 0 && 
        coreLoop.Currency.Delivery + Delta.Delivery >= 0 &&
        coreLoop.Currency.TapeLength + Delta.TapeLength >= 0 && 
        coreLoop.Currency.HandSize + Delta.HandSize >= 0;

    public override string ToString() => $"Currency delta: {Delta}, {nameof(CanCorrupt)}={CanCorrupt} {base.ToString()}";
}
