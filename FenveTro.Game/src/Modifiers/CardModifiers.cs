using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Modifiers;

/// <summary>
/// Corrupt on a card or a cell. Only the card's version acts; a corrupt cell stops the board's
/// reachability and is copied onto the tape by Move.
/// </summary>
public abstract record CorruptModifierBase(EModifierKind Kind, EModifierDuration Duration) : Modifier(Kind, EModifierId.Corrupt, Duration);

/// <summary>
/// The runs of a card, as RunProgram reports them: a card's modifiers see every batch of its run,
/// and some act once a run.
/// </summary>
internal static class CardRun
{
    /// <summary>
    /// True for the first call in each run of the card; the run is noted in answered.
    /// </summary>
    public static bool IsNew(Entity card, List<Result> results, ref Result? answered)
    {
        var run = results.LastOrDefault(r => r is RunCardResult runCard && ReferenceEquals(runCard.Card, card));
        if (run == null || ReferenceEquals(run, answered))
            return false;

        answered = run;
        return true;
    }
}

/// <summary>
/// Unreliable on a card, or on the cell the avatar stands on: with UnreliableChance the instruction
/// fails whole, as the modifier joins the debuff sources of its non-immune intents.
/// </summary>
public abstract record UnreliableModifierBase(EModifierKind Kind, EModifierDuration Duration) : Modifier(Kind, EModifierId.Unreliable, Duration)
{
    /// <summary>
    /// Whether the instruction running now fails for this modifier.
    /// </summary>
    private bool m_Failing;

    /// <summary>
    /// The stack rolls with the card of an instruction as it starts and clears the roll with null
    /// as it ends. A card immune to Unreliable never fails for it, whichever entity holds it.
    /// </summary>
    public void Roll(Card? instruction, CoreLoop coreLoop) =>
        m_Failing = instruction != null
                    && !instruction.Modifiers.OfType<GlobalImmunityModifier>().Any(m => m.Covers(EModifierId.Unreliable))
                    && coreLoop.Random.NextSingle() < Balancing.Instance.UnreliableChance;

    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        if (!m_Failing)
            return;

        foreach (var intent in intents)
            if (!intent.Immune)
                intent.DebuffSources.Add(this);
    }

    public override string ToolTip => $"The instruction fails {Balancing.Instance.UnreliableChance * 100f:N0}% of the time.";
}

/// <summary>
/// Turns its card's instructions around: moves go backwards, turns the other way, interactions act
/// behind, and immunities and currency changes that can be corrupted do the reverse.
/// </summary>
public record CorruptCardModifier(EModifierDuration Duration) : CorruptModifierBase(EModifierKind.Card, Duration)
{
    protected override Modifier CreateInstance() => new CorruptCardModifier(Duration);

    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        if (owner is not Card)
            return;

        foreach (var intent in intents)
        {
            if (intent.Immune)
                continue;

            switch (intent)
            {
                case Move move:
                    move.Direction = move.Direction.Opposite();
                    break;
                case Turn turn:
                    turn.Delta = -turn.Delta;
                    break;
                case Interact interact:
                    interact.Direction = interact.Direction.Opposite();
                    break;
                case ImmunizeCard { CanCorrupt: true } immunize:
                    immunize.DebuffState = false;
                    break;
                case ModifyCurrency { CanCorrupt: true } modifyCurrency:
                    var d = modifyCurrency.Delta;
                    modifyCurrency.Delta = new Currency(-d.Energy, -d.MaxCarry, -d.Carry, -d.Delivery, -d.TapeLength, -d.HandSize);
                    break;
            }
        }
    }

    public override string ToolTip => "The instruction does the opposite.";
}

public record UnreliableCardModifier(EModifierDuration Duration) : UnreliableModifierBase(EModifierKind.Card, Duration)
{
    protected override Modifier CreateInstance() => new UnreliableCardModifier(Duration);
}

/// <summary>
/// RunProgram may swap such a card with the next one; the modifier has no rule of its own.
/// </summary>
public record RaceConditionModifier(EModifierDuration Duration) : Modifier(EModifierKind.Card, EModifierId.RaceCondition, Duration)
{
    protected override Modifier CreateInstance() => new RaceConditionModifier(Duration);

    public override string ToolTip => $"The instruction swaps with the next one {Balancing.Instance.RaceConditionChance * 100f:N0}% of the time.";
}

public record ThrottledModifier(EModifierDuration Duration) : Modifier(EModifierKind.Card, EModifierId.Throttled, Duration)
{
    /// <summary>
    /// The run of the card this modifier last charged, so each run pays the extra once.
    /// </summary>
    private Result? m_ChargedRun;

    protected override Modifier CreateInstance() => new ThrottledModifier(Duration);

    /// <summary>
    /// Charges the card's cost, or on a card that costs nothing to play the first intent of its
    /// run, so a throttled rest restores less.
    /// </summary>
    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        if (!CardRun.IsNew(owner, results, ref m_ChargedRun))
            return;

        var cost = intents.ToArray().FirstOrDefault(i => i is CardCostIntent c && ReferenceEquals(c.Card, owner)) ?? intents[0];
        cost.EnergyCost += Balancing.Instance.CardPlayEnergyCost;
    }

    public override string ToolTip => $"The instruction costs {Balancing.Instance.CardPlayEnergyCost} more energy.";
}

public record OptimizedModifier(EModifierDuration Duration) : Modifier(EModifierKind.Card, EModifierId.Optimized, Duration)
{
    protected override Modifier CreateInstance() => new OptimizedModifier(Duration);

    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        foreach (var intent in intents)
            if (intent is CardCostIntent cost && ReferenceEquals(cost.Card, owner))
                cost.EnergyCost = 0;
    }

    public override string ToolTip => "The instruction costs no energy.";
}

/// <summary>
/// With EffectiveChance its card acts twice: once the card has run, its intents are made again from
/// the avatar's cell and run once more, without the cost.
/// </summary>
public record EffectiveModifier(EModifierDuration Duration) : Modifier(EModifierKind.Card, EModifierId.Effective, Duration)
{
    /// <summary>
    /// The run of the card this modifier last answered, so each run of the card is doubled at most
    /// once, whatever its follow-up intents.
    /// </summary>
    private Result? m_AnsweredRun;

    protected override Modifier CreateInstance() => new EffectiveModifier(Duration);

    public override void After(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        if (owner is not Card card || !CardRun.IsNew(card, results, ref m_AnsweredRun))
            return;

        if (coreLoop.Random.NextSingle() >= Balancing.Instance.EffectiveChance)
            return;

        List<Intent> again = [];
        card.CreateIntents(coreLoop.Board.Cells.Single(c => c.Poi is Avatar), coreLoop, requestId, again, results);
        newIntents.AddRange(again.Where(i => i is not CardCostIntent));
    }

    public override string ToolTip => $"The instruction runs twice {Balancing.Instance.EffectiveChance * 100f:N0}% of the time.";
}

/// <summary>
/// Takes no hand space; Card.OccupiedSpace reads it.
/// </summary>
public record EfficientModifier(EModifierDuration Duration) : Modifier(EModifierKind.Card, EModifierId.Efficient, Duration)
{
    protected override Modifier CreateInstance() => new EfficientModifier(Duration);

    public override string ToolTip => "The instruction takes no space in the hand.";
}

/// <summary>
/// RunProgram returns such a card to the hand instead of the discard pile.
/// </summary>
public record PersistentModifier(EModifierDuration Duration) : Modifier(EModifierKind.Card, EModifierId.Persistent, Duration)
{
    protected override Modifier CreateInstance() => new PersistentModifier(Duration);

    public override string ToolTip => "The instruction returns to the hand after the program.";
}

/// <summary>
/// Makes its card immune: each entry's source debuffs the card's other modifiers with that id, or
/// all of them for _Invalid, until this modifier is removed.
/// </summary>
public record GlobalImmunityModifier(EModifierDuration Duration) : Modifier(EModifierKind.Card, EModifierId.GlobalImmunity, Duration)
{
    public List<(Card Source, EModifierId Id)> Modifiers { get; } = [];

    /// <summary>
    /// Every source ever listed, so that one whose entry was taken out is lifted too.
    /// </summary>
    private readonly HashSet<Card> m_Sources = [];

    protected override Modifier CreateInstance()
    {
        var clone = new GlobalImmunityModifier(Duration);
        clone.Modifiers.AddRange(Modifiers);
        clone.m_Sources.UnionWith(m_Sources);
        return clone;
    }

    public bool Covers(EModifierId id) => Modifiers.Any(m => m.Id == EModifierId._Invalid || m.Id == id);

    /// <summary>
    /// Lifts what it put on before and puts on what the entries cover now.
    /// </summary>
    public void Apply(Entity owner)
    {
        Lift(owner);
        foreach (var (source, id) in Modifiers)
            foreach (var modifier in Covered(owner, id))
                modifier.DebuffSources.Add(source);
    }

    public override void OnAdded(Entity owner, List<Intent> newIntents) => Apply(owner);

    public override void OnRemoved(Entity owner, List<Intent> newIntents) => Lift(owner);

    private void Lift(Entity owner)
    {
        m_Sources.UnionWith(Modifiers.Select(m => m.Source));
        foreach (var modifier in owner.Modifiers)
            modifier.DebuffSources.ExceptWith(m_Sources);
    }

    private IEnumerable<Modifier> Covered(Entity owner, EModifierId id) =>
        owner.Modifiers.Where(m => !ReferenceEquals(m, this) && (id == EModifierId._Invalid || m.Id == id));

    public override string ToolTip => $"Immune to {string.Join(", ", Modifiers.Select(m => m.Id == EModifierId._Invalid ? "all modifiers" : m.Id.ToString()).Distinct())}.";
}
