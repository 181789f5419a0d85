/*
 * Attaches a Pest, Gravity or HeatWave modifier to the core loop's robot and emits a bare
 * ModifyRobotResult, which carries only the request id.
 */
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Robots;

namespace FenveTro.Game.Intents;

public class ModifyRobot(EModifierId modifierId, EModifierDuration duration) : Intent {
    public EModifierId ModifierId { get; set; } = modifierId;
    public EModifierDuration Duration { get; set; } = duration;

    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        var robot = coreLoop.Robot;

        // Any other id throws ArgumentOutOfRangeException; IsValid admits only these three.
        Modifier modifier = ModifierId switch {
            EModifierId.Pest => new PestModifier(Duration),
            EModifierId.Gravity => new GravityModifier(Duration),
            EModifierId.HeatWave => new HeatWaveModifier(Duration),
            _ => throw new ArgumentOutOfRangeException()
        };
        
        robot.AddModifier(modifier, newIntents);
        
        results.Add(new ModifyRobotResult(requestId));
        
        base.Run(requestId, coreLoop, newIntents, results);
    }

    /// <summary>
    /// Also rejects the intent when the robot already has a modifier with the same id, so none of
    /// the three stacks.
    /// </summary>
    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && ModifierId is EModifierId.Pest or EModifierId.HeatWave or EModifierId.Gravity &&
        coreLoop.Robot.Modifiers.All(m => m.Id != ModifierId);

    public override string ToString() => $"Modify robot with {ModifierId}, {Duration}, {base.ToString()}";
}
