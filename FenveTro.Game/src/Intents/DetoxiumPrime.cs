/*
 * Clears the Corrupt modifier from the cell next to the given one, in the intent's Direction. If
 * that neighbour is off the board or not corrupt, Run reports NoTarget and stops. Otherwise it
 * removes the modifier and reports a copy of the board. The intent is valid only while the avatar
 * stands on the given cell.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Intents;

/// <summary>
/// Heals the cell ahead: its corrupt modifier is removed.
/// </summary>
public class DetoxiumPrime(Cell cell, Card card, EDirection direction) : Intent {
    public EDirection Direction { get; set; } = direction;

    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        // A negative index means the neighbour hex lies off the board.
        var targetIndex = coreLoop.Board.FindCellIndex(cell.Hex.GetNeighbour(Direction));
        var target = targetIndex < 0 ? null : coreLoop.Board.Cells[targetIndex];
        var corrupt = target?.Modifiers.FirstOrDefault(m => m.Id == EModifierId.Corrupt);
        // Either failure returns before base.Run, so the base step is skipped.
        if (target == null || corrupt == null) {
            results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NoTarget, card, cell));
            return;
        }

        target.RemoveModifier(corrupt, newIntents);
        // The result gets its own board copy, taken after the removal, so it shows the board at
        // this point.
        results.Add(new ModifyCellResult(requestId, new Board.Board(coreLoop.Board), EModifierId.Corrupt, target.Hex));

        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool IsValid(CoreLoop coreLoop) => base.IsValid(coreLoop) && cell.Poi is Avatar;

    public override string ToString() => $"Detoxium prime towards {Direction} from {cell.Hex}, {base.ToString()}";
}
