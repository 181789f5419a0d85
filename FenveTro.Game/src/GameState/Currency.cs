namespace FenveTro.Game.GameState;

/// <summary>
/// The player's resources. Intents change the fields in place, so it is a mutable struct held in a
/// field of <see cref="CoreLoop"/>.
/// </summary>
public record struct Currency(int Energy, int MaxCarry, int Carry, int Delivery, int TapeLength, int HandSize);
