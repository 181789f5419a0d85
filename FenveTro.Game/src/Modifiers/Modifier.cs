using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Modifiers;

/// <summary> Base class for every modifier. </summary>
public abstract record Modifier (EModifierKind Kind, EModifierId Id, EModifierDuration Duration)
{
    /// <summary>
    /// Entities acting as debuff sources for the modifier.
    /// </summary>
    public HashSet<Entity> DebuffSources { get; } = [];

    /// <summary>
    /// Creates an uninitialized instance of the modifier, used for eg <see cref="DeepClone"/>.
    /// </summary>
    protected abstract Modifier CreateInstance();

    /// <summary>
    /// Creates a deep clone of the modifier, including the <see cref="DebuffSources"/>.
    /// </summary>
    public Modifier DeepClone ()
    {
        // The clone comes from CreateInstance, so only the debuff sources are copied onto it here;
        // any other state has to be set there.
        var clone = CreateInstance();
        // The Entity references are added as they are, so the clone shares the same entities
        // rather than copies of them.
        foreach (var x in DebuffSources)
            clone.DebuffSources.Add(x);
        return clone;
    }

    /// <summary>
    /// The tool-tip for the modifier.
    /// </summary>
    public abstract string ToolTip { get; }

    /// <summary>
    /// Happens when <i>this</i> modifier is applied to some <paramref name="owner"/> <see cref="Entity"/>.
    /// </summary>
    public virtual void OnAdded (Entity owner, List<Intent> newIntents) { }

    /// <summary> Happens before Intents cause Results. </summary>
    /// <param name="requestId">original Id</param>
    /// <param name="intents">list of all current Intents to happen this frame</param>
    /// <param name="coreLoop">the game (state), which owns the modifier</param>
    /// <param name="owner">the Entity that owns the <i>this</i> Modifier</param>
    /// <param name="newIntents">the Intents to happen before <paramref name="intents"/> (before results)</param>
    /// <param name="results">self explanatory </param>
    public virtual void Before (Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop, Entity owner, List<Intent> newIntents, List<Result> results) { }


    /// <summary> Same as <see cref="Before"/>, but afterwards. </summary>
    /// <inheritdoc cref="Before"/> 
    public virtual void After (Guid requestId, ReadOnlySpan<Intent> intents, CoreLoop coreLoop,  Entity owner, List<Intent> newIntents, List<Result> results) { }

    /// <summary> As <see cref="OnAdded"/>, but for when a Modifier is removed. </summary>
    public virtual void OnRemoved (Entity owner, List<Intent> newIntents) { }

    #region overrides

    /// <inheritdoc/> 
    public override string ToString ()
    {
        // Only shows whether any debuff source exists, not how many.
        var decorator = DebuffSources.Count > 0 ? ", debuffed" : "";
        // Kind is left out. For example, with one debuff source this gives "<Id, Duration,
        // debuffed>", and with none it gives "<Id, Duration>".
        return $"<{Id}, {Duration}{decorator}>";
    }

    #endregion
}
