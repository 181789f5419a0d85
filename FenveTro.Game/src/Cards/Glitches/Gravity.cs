/*
 * Glitch card that, when run, ignores the avatar cell and the board and queues a single temporary
 * Gravity modifier on the robot. The tooltip shows a matching temporary GravityModifier so the
 * player sees the same effect.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;


namespace FenveTro.Game.Cards.Glitches;

public record Gravity : GlitchCard
{
	public Gravity()
		: base(ECard.Gravity) { }

	public override void CreateIntents(Cell avatarCell, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
	{
		intents.Add(new ModifyRobot(EModifierId.Gravity, EModifierDuration.Temporary));
	}

	public override string ToolTip => $"Carry capacity temporarily reduced.";
	public override Modifier[] TooltipModifiers => [ new GravityModifier(EModifierDuration.Temporary) ];
}
