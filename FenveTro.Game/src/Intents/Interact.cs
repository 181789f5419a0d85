/*
 * Resolves the robot's interaction with the neighbouring cell in Direction. It tops up carry from
 * a crate, delivers carry to a shed, or queues a donkey or tower intent; otherwise it reports why
 * nothing happened. Only a cell holding an Avatar may act. Energy is charged through base.Run on
 * every path, including failures.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;
using FenveTro.Game.Robots;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Intents;

// From robot
public class Interact(Cell cell, Card card, EDirection direction) : Intent {
    public EDirection Direction { get; set; } = direction;
    
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        // The dry malus is added to EnergyCost before base.Run, so it is charged in this same run.
        if (cell.Type == ECellType.Dry) {
            EnergyCost += Balancing.Instance.DryInteractEnergyMalus;
        }

        var targetHex = cell.Hex.GetNeighbour(Direction);
        var targetIndex = coreLoop.Board.FindCellIndex(targetHex);
        if (targetIndex < 0) {
            results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NotFound, card, cell));
        } else {
            var target = coreLoop.Board.Cells[targetIndex];

            // Picking up from a crate
            if (target.Poi is Crate crate) {
                // Takes only what fits: with crate 5, MaxCarry 4 and Carry 1 it takes 3. The
                // PickUp is queued at cost 0, so energy is charged once, here.
                var amount = Math.Min(crate.Amount, coreLoop.Currency.MaxCarry - coreLoop.Currency.Carry);
                if (amount <= 0) {
                    results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NoAmount, card, cell));
                } else {
                    newIntents.Add(new PickUp(target, crate, amount, 0));
                }
            // Delivering to a shed
            } else if (target.Poi is Shed shed) {
                var carry = coreLoop.Currency.Carry;
                if (carry <= 0) {
                    results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NoAmount, card, cell));
                } else {
                    // Delivers what the shed still needs and counts the rest as overspill without
                    // removing it from carry: carry 6 with remaining 4 delivers 4, leaves carry 2
                    // and adds 2 to Overspill. With nothing remaining, amount is 0 and no result
                    // is emitted.
                    var amount = Math.Min(carry, shed.Remaining);
                    var overspill = Math.Max(0, carry - amount);
                    if (amount > 0) {
                        shed.Received += amount;
                        coreLoop.Currency.Carry -= amount;
                        coreLoop.Currency.Delivery += amount;
                        coreLoop.Overspill += overspill;

                        results.Add(new PoiResult(requestId, new(coreLoop.Board), shed, target.Hex));
                        results.Add(new CurrencyResult(requestId, coreLoop.Currency));
                        results.Add(new ModifyRobotResult(requestId));
                    }
                }
            // Picking up a donkey
            } else if (target.Poi is Donkey) {
                // Donkey and tower changes happen in queued zero-cost intents, not here.
                newIntents.Add(new DonkeyIntent(card, target, 0));
            // Toggling a tower
            } else if (target.Poi is Tower tower) {
                newIntents.Add(new TowerIntent(target, tower, false, 0));
                results.Add(new PoiResult(requestId, new(coreLoop.Board), tower, target.Hex));
            } else {
                results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NoTarget, card, cell));
            }
        }
        
        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override bool IsValid(CoreLoop coreLoop) => base.IsValid(coreLoop) && cell.Poi is Avatar;

    public override string ToString() => $"Interact with {Direction} from {cell}, {base.ToString()}";
}
