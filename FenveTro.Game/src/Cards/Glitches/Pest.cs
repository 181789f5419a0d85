/*
 * Glitch card that queues one temporary Pest modifier on the robot, whatever cell the avatar is
 * on.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;


namespace FenveTro.Game.Cards.Glitches;

public record Pest : GlitchCard
{
	public Pest()
		: base(ECard.Pest) { }

	public override void CreateIntents(Cell avatarCell, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
	{
		intents.Add(new ModifyRobot(EModifierId.Pest, EModifierDuration.Temporary));
	}

	/// <summary>
	/// The balancing multiplier is scaled by 100 and printed with no decimals, so 0.5 shows as 50%.
	/// </summary>
	public override string ToolTip => $"Deliveries temporarily reduced by {Balancing.Instance.PestDeliveryMultiplier * 100f:N0}%.";
	public override Modifier[] TooltipModifiers => [ new PestModifier(EModifierDuration.Temporary) ];
}
