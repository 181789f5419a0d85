using FenveTro.Game.Intents;

namespace FenveTro.Game.Modifiers;

public record Entity
{
    #region Fields

    /// <summary>
    /// Modifiers to this entity.
    /// </summary>
    private readonly List<Modifier> m_Modifiers = [];

    #endregion Fields

    /// <summary>
    /// Instantiates a new generic <see cref="Entity"/>.
    /// </summary>
    public Entity()
    {
    }

    /// <summary>
    /// Each modifier is copied with DeepClone and added through AddModifier, so OnAdded runs
    /// against the copy. Intents it produces go to a throwaway list.
    /// </summary>
    protected Entity(Entity clone)
    {
        m_Modifiers = [];

        foreach (var modifier in clone.Modifiers)
        {
            AddModifier(
                modifier: modifier.DeepClone(),
                newIntents: []);
        }
    }

    #region Properties

    /// <summary>
    /// This entity modifiers.
    /// </summary>
    public IReadOnlyList<Modifier> Modifiers => m_Modifiers;

    #endregion Properties

    #region Methods

    /// <summary>
    /// Insert a new modifier to this entity at the lowest priority.
    /// </summary>
    /// <param name="modifier">New modifier to add.</param>
    /// <param name="newIntents">New intents generated as a result of this modifier.</param>
    public void InsertModifier(Modifier modifier, List<Intent> newIntents)
    {
        // Duplicates are judged by Id, not by reference.
        if (m_Modifiers.Any(m => m.Id == modifier.Id))
        {
            throw new InvalidOperationException();
        }

        // Index 0 is the lowest priority, so AddModifier's append gives the highest.
        m_Modifiers.Insert(0, modifier);

        // Runs after insertion, so the modifier already appears in Modifiers.
        modifier.OnAdded(owner: this, newIntents: newIntents);
    }

    /// <summary>
    /// Add a new modifier to this entity.
    /// </summary>
    /// <param name="modifier">New modifier to add.</param>
    /// <param name="newIntents">New intents generated as a result of this modifier.</param>
    public void AddModifier(Modifier modifier, List<Intent> newIntents)
    {
        if (m_Modifiers.Any(m => m.Id == modifier.Id))
        {
            throw new InvalidOperationException();
        }

        m_Modifiers.Add(modifier);

        modifier.OnAdded(owner: this, newIntents: newIntents);
    }

    /// <summary>
    /// Removes a modifier from this entity.
    /// </summary>
    /// <param name="modifier">Modifier to removed.</param>
    /// <param name="newIntents">New intents generated as a result of this modifier.</param>
    public void RemoveModifier(Modifier modifier, List<Intent> newIntents)
    {
        // Matches by Equals rather than by Id. When the modifier is absent this throws and
        // OnRemoved is not called.
        if (!m_Modifiers.Remove(modifier))
        {
            throw new InvalidOperationException();
        }

        modifier.OnRemoved(owner: this, newIntents: newIntents);
    }

    /// <summary>
    /// See <see cref="ToString"/>.
    /// </summary>
    /// <returns>A string that contains the modifiers of this entity</returns>
    public override string ToString()
    {
        // Lowest priority first; an entity with no modifiers gives "[]".
        return $"[{string.Join(", ", m_Modifiers)}]";
    }

    #endregion Methods
}
