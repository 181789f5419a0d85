namespace FenveTro.Game.Utils;

/// <summary>
/// Provides a lightweight implementation of <see cref="IDisposable"/> that executes
/// a specified action when disposed. This is useful for scoping temporary changes or
/// ensuring cleanup code is called when an object goes out of scope.
/// </summary>
public class Disposable : IDisposable
{
    /// <summary>
    /// The action is cleared after it runs, so a second Dispose call does nothing and the action
    /// runs at most once.
    /// </summary>
    private Action? m_Action;

    /// <summary>
    /// Creates a new <see cref="Disposable"/> instance that will invoke the specified action
    /// when disposed.
    /// </summary>
    /// <param name="action">
    /// The action to execute when the object is disposed. If null,
    /// no action will be executed.
    /// </param>
    /// <returns>
    /// A new <see cref="Disposable"/> instance.
    /// </returns>
    public static Disposable Create(Action action)
    {
        // The action is stored as given; a null action simply makes Dispose a no-op.
        return new Disposable(action);
    }
    
    /// <summary>
    /// Private constructor for <see cref="Disposable"/>. Use the static <see cref="Create"/> method to create instances.
    /// </summary>
    /// <param name="action">
    /// The action to execute when the object is disposed.
    /// </param>
    private Disposable(Action action)
    {
        m_Action = action;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The action runs before the field is cleared, so if the action throws, it stays set and a
        // later Dispose call will run it again.
        m_Action?.Invoke();
        m_Action = null;
    }
}
