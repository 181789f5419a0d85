/*
 * Glitch card that walks every board cell and queues a temporary Drought modifier on it. Every
 * Fertile cell always gets one, each Grass cell gets one only when its own random draw falls below
 * the balancing probability, and all other cell types are skipped.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;


namespace FenveTro.Game.Cards.Glitches;

public record Drought : GlitchCard
{
	public Drought()
		: base(ECard.Drought) { }

	public override void CreateIntents(Cell avatarCell, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
	{
		foreach (var cell in coreLoop.Board.Cells)
		{
			if (cell.Type == ECellType.Fertile)
			{
				intents.Add(new ModifyCell(cell, EModifierId.Drought, EModifierDuration.Temporary));
				continue;
			}

			if (cell.Type == ECellType.Grass)
			{
				// NextSingle returns a value in [0,1), so a probability of 0 never adds the
				// modifier and 1 always does.
				if (coreLoop.Random.NextSingle() < Balancing.Instance.DroughtTransformProbability) intents.Add(new ModifyCell(cell, EModifierId.Drought, EModifierDuration.Temporary));
				continue;
			}
		}
	}

	public override string ToolTip => $"Fertility in the land is drastically reduced.";
	public override Modifier[] TooltipModifiers => [ new DroughtModifier(EModifierDuration.Temporary) ];
}
