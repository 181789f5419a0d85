using System.Runtime.CompilerServices;
using Godot;
using FenveTro.Game.Board;
using FenveTro.Game.Execution.Results;


public partial class BoardNode: Node3D
{
    /// <summary>
    /// Stays null until _Ready runs, so Configure(Board) before then does nothing.
    /// </summary>
    private HexBoard3D? m_HexBoard3D;

    public override void _Ready()
    {
        m_HexBoard3D = GetNode<HexBoard3D>("HexBoard3D");
    }

    public override void _Process(double delta)
    {
    }

    public void Configure(FenveTro.Game.Board.Board board)
    {
        m_HexBoard3D?.Configure(board);
    }

    public void Configure(Result result, Tween tween)
    {
        if (result is CellTypeResult cellTypeResult)
        {
            int index = cellTypeResult.Board.FindCellIndex(cellTypeResult.Hex);
            Cell cell = cellTypeResult.Board.Cells[index];
            // Cell type changes are applied when the tween reaches this callback, so the board
            // keeps its old look until earlier queued animations have played.
            tween.TweenCallback(Callable.From(() => m_HexBoard3D!.Configure(cell)));
        }
        else if (result is ModifyCellResult modifyCell)
        {
            int index = modifyCell.Board.FindCellIndex(modifyCell.Hex);
            Cell cell = modifyCell.Board.Cells[index];

            // Modifier and point-of-interest changes hand the tween to the board, which queues its
            // own animation steps instead of applying them at once.
            m_HexBoard3D!.ModifyCell(cell, modifyCell.Modifier, tween);
        }
        else if (result is PoiResult poiResult)
        {
            int index = poiResult.Board.FindCellIndex(poiResult.Hex);
            Cell cell = poiResult.Board.Cells[index];
            m_HexBoard3D!.ModifyPoi(cell, poiResult.Poi, tween);
        }
    }
}
