/*
 * Adds a Rain or Drought modifier to one board cell and reports it with a board built from the
 * current one and the cell's hex.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Intents;

public class ModifyCell(Cell cell, EModifierId modifierId, EModifierDuration duration) : Intent {
    public EModifierId ModifierId { get; set; } = modifierId;
    public EModifierDuration Duration { get; set; } = duration;

    public Cell Cell { get; set; } = cell;

    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        // Only Rain and Drought map to a modifier and any other id throws; IsValid prevents this
        // by admitting just these two.
        Modifier modifier = ModifierId switch {
            EModifierId.Rain => new RainModifier(Duration),
            EModifierId.Drought => new DroughtModifier(Duration),
            _ => throw new ArgumentOutOfRangeException()
        };
        
        Cell.AddModifier(modifier, newIntents);
        
        results.Add(new ModifyCellResult(requestId, new Board.Board(coreLoop.Board),ModifierId, Cell.Hex));
        
        base.Run(requestId, coreLoop, newIntents, results);
    }

    /// <summary>
    /// A cell that already has a modifier with this id is rejected, so the same one does not stack.
    /// </summary>
    public override bool IsValid(CoreLoop coreLoop) =>
        base.IsValid(coreLoop) && ModifierId is EModifierId.Rain or EModifierId.Drought &&
        Cell.Modifiers.All(m => m.Id != ModifierId);

    public override string ToString() => $"Modify {Cell.Hex} with {ModifierId}, {Duration}, {base.ToString()}";
}
