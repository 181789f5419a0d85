/*
 * Switches a tower on or off and passes that change on through Unreliable modifiers. The tower's
 * own cell and each on-board neighbour add the tower cell as a debuff source when the tower goes
 * inactive, and drop it when the tower becomes active. Results carry the tower's new state and
 * every neighbouring modifier touched.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Intents
{
    public class TowerIntent : Intent
    {
        /// <summary>
        /// energyCost goes to the base intent; active is the state the tower will be switched to.
        /// </summary>
        public TowerIntent(Cell cell, Tower tower, bool active, int energyCost) : base(energyCost)
        {
            Cell = cell;
            Tower = tower;
            Active = active;
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            var board = coreLoop.Board;
            foreach (var modifier in Cell.Modifiers)
            {
                if (modifier.Id != EModifierId.Unreliable)
                    continue;

                // Changes on the tower's own cell get no ModifyCellResult, unlike neighbours; only
                // the PoiResult below reports this cell.
                if (Active)
                {
                    modifier.DebuffSources.Remove(Cell);
                }
                else
                {
                    modifier.DebuffSources.Add(Cell);
                }
            }

            Tower.Active = Active;

            results.Add(new PoiResult(requestId,
                                      new(coreLoop.Board),
                                      Tower,
                                      Cell.Hex));

            // Update unreliable modifiers on neighbouring cells.
            for (var i = 0; i < (int)EDirection.Max; i++)
            {
                // Each direction below EDirection.Max is tried; a negative index marks a hex off
                // the board, which is skipped.
                var neighbourHex = Cell.Hex.GetNeighbour((EDirection)i);
                var neighbourCellIndex = board.FindCellIndex(neighbourHex);
                if (neighbourCellIndex < 0)
                    continue;

                var neighbourCell = board.Cells[neighbourCellIndex];
                foreach (var modifier in neighbourCell.Modifiers)
                {
                    if (modifier.Id != EModifierId.Unreliable)
                        continue;

                    if (Active)
                    {
                        modifier.DebuffSources.Remove(Cell);
                    }
                    else
                    {
                        modifier.DebuffSources.Add(Cell);
                    }

                    // One result goes out per Unreliable modifier changed, each with a fresh board
                    // snapshot.
                    results.Add(new ModifyCellResult(requestId,
                                                     new(coreLoop.Board),
                                                     EModifierId.Unreliable,
                                                     neighbourCell.Hex));
                }
            }

            base.Run(requestId, coreLoop, newIntents, results);
        }

        public override bool IsValid(CoreLoop coreLoop)
        {
            // Rejects a request that would not change the tower, so the cell is not added or
            // removed as a source twice in a row.
            if (Tower.Active == Active)
                return false;

            return base.IsValid(coreLoop);
        }

        public Cell Cell { get; }
        public Tower Tower { get; }

        public bool Active { get; set; }

        public override string ToString() => $"Tower at {Cell.Hex}, Active={Active}, " + base.ToString();
    }
}
