namespace FenveTro.Game.GameState;

/// <summary>
/// What the player chose on the meta screen; robots read the difficulty from it.
/// </summary>
public record MatchParameters(ERobotType RobotType, EDifficulty Difficulty, int Seed);
