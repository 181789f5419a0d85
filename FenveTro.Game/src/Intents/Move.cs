/*
 * Moves the avatar from its cell by Amount hex steps in Direction and reports the change. IsValid
 * requires an Avatar on the starting cell, and Run relies on that for its cast. Run checks that
 * the destination is on the board and, unless blocking is ignored, that it is free. It then
 * relocates the avatar, emits two PoiResults and updates the loop's path statistics. Corrupt and
 * Unreliable modifiers on the destination queue temporary modifiers for the cards after this one
 * on the tape.
 */
using System;
using System.Collections.Generic;
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Intents
{
    public class Move : Intent
    {
        public Move(Cell cell, Card card, EDirection direction, bool ignoreBlocking, int amount) : base(0)
        {
            _cell = cell;
            _card = card;
            _ignoreBlocking = ignoreBlocking;
            Direction = direction;
            Amount = amount;
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            // The mud cost is queued before the bounds and blocking checks, so a move that is
            // later rejected still leaves this ModifyCurrency intent in newIntents.
            if (_cell.Type == ECellType.Mud)
            {
                newIntents.Add(new ModifyCurrency(
                    new Currency(-Balancing.Instance.MudMoveEnergyCost, 0, 0, 0, 0, 0), false));
            }

            // Only the final hex is computed and checked; hexes passed on the way are not tested.
            // With Amount 0 or less the loop does not run, so the target is the avatar's own cell,
            // and without ignoreBlocking that cell's Poi makes it Blocked.
            var target = _cell.Hex;
            for (var i = 0; i < Amount; i++)
                target = target.GetNeighbour(Direction);
            var neighbourIndex = coreLoop.Board.FindCellIndex(target);
            // A negative index means the hex lies off the board.
            if (neighbourIndex < 0)
            {
                results.Add(new InvalidInstructionResult(requestId, EInvalidReason.OutOfBounds, _card, _cell));
                return;
            }

            var targetCell = coreLoop.Board.Cells[neighbourIndex];
            // Either a Blocked cell type or any Poi on the cell rejects the move; ignoreBlocking
            // bypasses both.
            if (!_ignoreBlocking && (targetCell.Type == ECellType.Blocked || targetCell.Poi != null))
            {
                results.Add(new InvalidInstructionResult(requestId, EInvalidReason.Blocked, _card, targetCell));
                return;
            }

            var avatar = (_cell.Poi as Avatar)!;

            // Clearing first and assigning second keeps the avatar in place when the target is the
            // starting cell.
            _cell.Poi = null;
            targetCell.Poi = avatar;

            // Both results are built after the move, so each carries the post-move board: the
            // first marks the origin as empty and the second places the avatar at the target.
            results.Add(new PoiResult(requestId, new Board.Board(coreLoop.Board), null, _cell.Hex));
            results.Add(new PoiResult(requestId, new Board.Board(coreLoop.Board), avatar, target));

            // PathLength grows by the step count Amount, one per neighbour step.
            coreLoop.PathLength += Amount;
            coreLoop.CellsVisited.Add(_cell.Hex);
            coreLoop.CellsVisited.Add(target);

            // Counts moves made while energy is already zero, one per move.
            if (coreLoop.Currency.Energy == 0)
            {
                coreLoop.EnergyWasted += 1;
            }

            foreach (var modifier in targetCell.Modifiers)
            {
                // Modifiers with any debuff source are skipped and have no effect here.
                if (modifier.DebuffSources.Count > 0)
                    continue;

                switch (modifier.Id)
                {
                    case EModifierId.Corrupt:
                    case EModifierId.Unreliable:
                        var tape = coreLoop.Tape;
                        // Only cards after this one receive the modifier: for tape [A, B, C] moved
                        // by B, only C is modified. If the card is not on the tape, IndexOf gives
                        // -1 and every tape card is affected.
                        var index = tape.IndexOf(_card);
                        for (var i = index + 1; i < tape.Count; i++)
                            newIntents.Add(new ModifyCard(tape[i], modifier.Id, EModifierDuration.Temporary, ECardLocation.Tape));

                        break;
                }
            }

            base.Run(requestId, coreLoop, newIntents, results);
        }

        public EDirection Direction { get; set; }

        public override bool IsValid(CoreLoop coreLoop)
        {
            if (!base.IsValid(coreLoop))
                return false;

            if (!(_cell.Poi is Avatar))
                return false;

            return true;
        }

        public int Amount { get; set; }

        public override string ToString()
        {
            return $"Move towards {Direction} by {Amount}, " + base.ToString();
        }

        private Cell _cell;
        private Card _card;
        private bool _ignoreBlocking;
    }
}
