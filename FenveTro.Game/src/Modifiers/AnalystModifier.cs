/*
 * A permanent robot modifier that, before intents run, adds the balancing analysis delta to each
 * DeferGlitch intent's energy cost, but only while the core loop's defer-glitch count is zero.
 */
using FenveTro.Game.Data;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Modifiers;

public record AnalystModifier() : Modifier(EModifierKind.Robot, EModifierId.Analytic, EModifierDuration.Permanent)
{
    protected override AnalystModifier CreateInstance() => new AnalystModifier();

    /// <summary>
    /// Edits the matching intents in place and leaves newIntents and results empty-handed.
    /// </summary>
    public override void Before(Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results)
    {
        foreach(var i in intents)
            if ( i is DeferGlitch deferGlitch )
                if ( coreLoop.DeferGlitchCount == 0 )
                    deferGlitch.EnergyCost += Balancing.Instance.AnalysisEnergyDelta;
    }

    public override string ToolTip => $"Reduces the energy cost for deferring a glitch by {Balancing.Instance.AnalysisEnergyDelta}";
}
