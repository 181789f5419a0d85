/*
 * Robot modifiers that act through the Before and After hooks that ModifierStack calls around each
 * batch of intents. Delivery modifiers note the Received count of every shed on the board in
 * Before when the batch holds an Interact. In After they call OnDelivery once per shed whose count
 * rose; Pest takes part of that back and CourierOverspill queues energy. Gravity, HeatWave and
 * RangerFertileRest act in Before, so their changes are in place before ModifierStack checks and
 * runs the batch.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Modifiers;

/// <summary>
/// Watches deliveries, which happen in Interact: the sheds' received goods are noted before such a
/// batch and compared after it.
/// </summary>
public abstract record DeliveryModifierBase(EModifierId Id, EModifierDuration Duration) : Modifier(EModifierKind.Robot, Id, Duration)
{
    /// <summary>
    /// Set by the last Before that saw an Interact and read by After, so both must run on the same
    /// batch.
    /// </summary>
    private (Shed Shed, int Received)[] m_Sheds = [];

    protected abstract void OnDelivery(Guid requestId, CoreLoop coreLoop, Cell shedCell, int amount, List<Intent> newIntents, List<Result> results);

    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        // Only a batch with an Interact can deliver; a shed placed after this snapshot is not
        // watched.
        if (HasInteract(intents))
            m_Sheds = coreLoop.Board.Cells.Select(c => c.Poi).OfType<Shed>().Select(s => (s, s.Received)).ToArray();
    }

    public override void After(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        if (!HasInteract(intents))
            return;

        // A delivery is a rise in Received: 3 before and 7 after gives an amount of 4, while an
        // equal or lower count calls nothing.
        foreach (var (shed, received) in m_Sheds)
            if (shed.Received > received)
                OnDelivery(requestId, coreLoop, coreLoop.Board.Cells.First(c => ReferenceEquals(c.Poi, shed)), shed.Received - received, newIntents, results);
    }

    private static bool HasInteract(ReadOnlySpan<Intent> intents)
    {
        foreach (var intent in intents)
            if (intent is Interact)
                return true;
        return false;
    }
}

/// <summary>
/// Only part of each delivery reaches the shed and counts; the rest of the goods handed over is
/// lost.
/// </summary>
public record PestModifier(EModifierDuration Duration) : DeliveryModifierBase(EModifierId.Pest, Duration)
{
    protected override Modifier CreateInstance() => new PestModifier(Duration);

    protected override void OnDelivery(Guid requestId, CoreLoop coreLoop, Cell shedCell, int amount, List<Intent> newIntents, List<Result> results)
    {
        // Truncating the kept part rounds the loss up: with a multiplier of 0.5, a delivery of 5
        // keeps 2 and loses 3.
        int lost = amount - (int)(amount * Balancing.Instance.PestDeliveryMultiplier);
        ((Shed)shedCell.Poi!).Received -= lost;
        coreLoop.Currency.Delivery -= lost;

        results.Add(new PoiResult(requestId, new Board.Board(coreLoop.Board), shedCell.Poi, shedCell.Hex));
        results.Add(new CurrencyResult(requestId, coreLoop.Currency));
    }

    public override string ToolTip => $"Only {Balancing.Instance.PestDeliveryMultiplier * 100f:N0}% of each delivery arrives.";
}

public record CourierOverspillModifier() : DeliveryModifierBase(EModifierId.CourierOverspill, EModifierDuration.Permanent)
{
    protected override Modifier CreateInstance() => new CourierOverspillModifier();

    protected override void OnDelivery(Guid requestId, CoreLoop coreLoop, Cell shedCell, int amount, List<Intent> newIntents, List<Result> results)
    {
        // One refund for each shed that received goods in the batch, whatever the amount; as a
        // follow-up it runs after the delivering batch.
        newIntents.Add(new ModifyCurrency(new Currency(Balancing.Instance.CourierEnergyReplenishOnDelivery, 0, 0, 0, 0, 0)));
    }

    public override string ToolTip => $"Each delivery gives back {Balancing.Instance.CourierEnergyReplenishOnDelivery} energy.";
}

/// <summary>
/// Lowers the carry capacity while it lasts and makes every move dearer.
/// </summary>
public record GravityModifier(EModifierDuration Duration) : Modifier(EModifierKind.Robot, EModifierId.Gravity, Duration)
{
    protected override Modifier CreateInstance() => new GravityModifier(Duration);

    /// <summary>
    /// Adding and removing queue opposite changes to the second Currency field, which the tooltip
    /// names carry capacity, so a pair leaves it as it was.
    /// </summary>
    public override void OnAdded(Entity owner, List<Intent> newIntents) =>
        newIntents.Add(new ModifyCurrency(new Currency(0, -Balancing.Instance.GravityMaxCarryPenalty, 0, 0, 0, 0)));

    public override void OnRemoved(Entity owner, List<Intent> newIntents) =>
        newIntents.Add(new ModifyCurrency(new Currency(0, Balancing.Instance.GravityMaxCarryPenalty, 0, 0, 0, 0)));

    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        // Raised in place before ModifierStack checks the batch, so its no-energy check already
        // sees the dearer move; each Gravity instance adds its own amount.
        foreach (var intent in intents)
            if (intent is Move move)
                move.EnergyCost += Balancing.Instance.GravityExtraMoveCost;
    }

    public override string ToolTip => $"Carry capacity lowered by {Balancing.Instance.GravityMaxCarryPenalty}; each move costs {Balancing.Instance.GravityExtraMoveCost} more energy.";
}

/// <summary>
/// Charges the penalty, or what energy is left of it, before a program runs, so the program's own
/// end-of-round check sees the lower energy.
/// </summary>
public record HeatWaveModifier(EModifierDuration Duration) : Modifier(EModifierKind.Robot, EModifierId.HeatWave, Duration)
{
    protected override Modifier CreateInstance() => new HeatWaveModifier(Duration);

    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        // Min keeps energy from going negative: with 2 energy and a penalty of 5 the charge is 2.
        // The ModifyCurrency goes to the Before list, which ModifierStack runs ahead of the batch.
        foreach (var intent in intents)
            if (intent is RunProgram)
                newIntents.Add(new ModifyCurrency(new Currency(-Math.Min(coreLoop.Currency.Energy, Balancing.Instance.HeatWaveEnergyPenalty), 0, 0, 0, 0, 0)));
    }

    public override string ToolTip => $"Running a program costs {Balancing.Instance.HeatWaveEnergyPenalty} energy.";
}

public record RangerFertileRestModifier() : Modifier(EModifierKind.Robot, EModifierId.RangerFertileRest, EModifierDuration.Permanent)
{
    protected override Modifier CreateInstance() => new RangerFertileRestModifier();

    /// <summary>
    /// A rest happens on the avatar's cell, so that cell's type decides.
    /// </summary>
    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        // The avatar lookup runs only for Rest intents, after the type test; Single throws unless
        // exactly one cell holds an Avatar.
        foreach (var intent in intents)
            if (intent is Rest rest && coreLoop.Board.Cells.Single(c => c.Poi is Avatar).Type == ECellType.Fertile)
                rest.EnergyCost -= Balancing.Instance.RangerFertileRestEnergyDelta;
    }

    public override string ToolTip => $"Resting on fertile ground restores {Balancing.Instance.RangerFertileRestEnergyDelta} more energy.";
}
