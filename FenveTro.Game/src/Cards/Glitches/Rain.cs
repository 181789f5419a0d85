/*
 * Queues a temporary Rain modifier on every rocky cell and on each grass cell that passes a random
 * roll; other cell types get nothing.
 */
using System.Collections.Immutable;
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Cards.Glitches;

public record Rain() : GlitchCard(ECard.Rain)
{
    public override void CreateIntents(
        Cell avatarCell,
        CoreLoop coreLoop,
        Guid requestId,
        List<Intent> intents,
        List<Result> results
    )
    {
        ImmutableArray<Cell> cells = coreLoop.Board.Cells;

        foreach (Cell c in cells)
        {
            if (c.Type == ECellType.Rocky)
                intents.Add(new ModifyCell(c, EModifierId.Rain, EModifierDuration.Temporary));
            else if (c.Type == ECellType.Grass)
            {
                // NextSingle returns a value in [0, 1), so a probability of 0.3 lets about 30% of
                // grass cells through, each rolled once in board order.
                if (coreLoop.Random.NextSingle() < Balancing.Instance.RainTransformProbability)
                    intents.Add(new ModifyCell(c, EModifierId.Rain, EModifierDuration.Temporary));
            }
        }
    }

    public override string ToolTip => "Increases fertility throughout the map.";
    /// <summary>
    /// The tooltip uses a temporary RainModifier, the same duration the intents apply.
    /// </summary>
    public override Modifier[] TooltipModifiers => [new RainModifier(EModifierDuration.Temporary)];
}
