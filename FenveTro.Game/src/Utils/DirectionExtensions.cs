namespace FenveTro.Game.Utils;

/// <summary>
/// Provides extension methods for manipulating <see cref="EDirection"/> values,
/// including rotation and opposite direction calculations.
/// </summary>
public static class DirectionExtensions
{
    /// <summary>
    /// Returns the direction directly opposite to the specified direction.
    /// </summary>
    /// <param name="d">The original direction.</param>
    /// <returns>
    /// The direction that is opposite to <paramref name="d"/>. This is equivalent to modifying by 3 steps.
    /// </returns>
    public static EDirection Opposite(this EDirection d) => Modify(d, 3);
    /// <summary>
    /// Rotates the specified direction one step to the left from the perspective of the rotating object
    /// (a left turn from the object's viewpoint).
    /// </summary>
    /// <param name="d">The direction to rotate.</param>
    /// <returns>The new direction after rotating left.</returns>
    public static EDirection RotateLeft(this EDirection d) => Modify(d, 1);
    /// <summary>
    /// Rotates the specified direction one step to the right from the perspective of the rotating object
    /// (a right turn from the object's viewpoint).
    /// </summary>
    /// <param name="d">The direction to rotate.</param>
    /// <returns>The new direction after rotating right.</returns>
    public static EDirection RotateRight(this EDirection d) => Modify(d, 5);

    /// <summary>
    /// Applies a modification (rotation) to the given direction by a specified amount.
    /// </summary>
    /// <param name="direction">
    /// The direction to modify.
    /// </param>
    /// <param name="delta">
    /// The number of steps to rotate the direction.
    /// </param>
    /// <returns>
    /// A new <see cref="EDirection"/> value representing the modified direction.
    /// </returns>
    public static EDirection Modify(EDirection direction, int delta)
    {
        // The enum is treated as six values 0..5 in turn order, so a delta of 5 is one step the
        // other way, and a delta of 3 gives the opposite direction.
        int n = (int)direction;
        n += delta;
        // The C# remainder keeps the sign of the dividend, so a negative delta can leave n in
        // -5..-1. For example, direction 1 with delta -3 gives -2, which becomes 4 after the
        // correction below.
        n %= (int)EDirection.Max;
        // Without this correction, a negative delta would cast to an undefined enum value.
        if (n < 0) n += (int)EDirection.Max;
        return (EDirection)n;
    }
}
