/*
 * Patch card that queues a Turn intent on the avatar cell with a step of +1, which the tooltip
 * describes as a 60 degree counter-clockwise turn. TurnRight does the same with -1.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;


namespace FenveTro.Game.Cards.Patches;

public record TurnLeft : PatchCard
{
	public TurnLeft()
		: base(ECard.TurnLeft, Balancing.Instance.TurnLeftCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Common) { }

	protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
	{
		intents.Add(new Turn(avatarCell, 1));
	}

	public override string ToolTip => $"Change the orientation by 60 degrees counter-clockwise";
}
