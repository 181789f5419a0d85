/*
 * Toggles a donkey between the core loop and a board cell: placing needs HasDonkey set and an
 * empty cell, and pickup needs HasDonkey clear and a Donkey on the cell.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Intents;

public class DonkeyIntent(Card card, Cell donkeyCell, int energyCost) : Intent(energyCost) {
    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results) {
        // Try placing donkey
        if (coreLoop.HasDonkey && donkeyCell.Poi == null) {
            coreLoop.HasDonkey = false;
            donkeyCell.Poi = new Donkey();

            results.Add(new PoiResult(requestId, new Board.Board(coreLoop.Board), donkeyCell.Poi, donkeyCell.Hex));
            // Placing subtracts DonkeyMaxCarryBonus in the second currency slot and pickup adds
            // the same amount back, so one place-and-pickup cycle nets zero.
            newIntents.Add(new ModifyCurrency(new Currency(0, -Balancing.Instance.DonkeyMaxCarryBonus, 0, 0, 0, 0)));
        // Try picking up donkey
        } else if (!coreLoop.HasDonkey && donkeyCell.Poi is Donkey donkey) {
            coreLoop.HasDonkey = true;
            donkeyCell.Poi = null;
            
            results.Add(new PoiResult(requestId, new Board.Board(coreLoop.Board), donkey, donkeyCell.Hex));
            newIntents.Add(new ModifyCurrency(new Currency(0, Balancing.Instance.DonkeyMaxCarryBonus, 0, 0, 0, 0)));
        } else {
            // Any other mix, such as holding a donkey while the cell already has a point of
            // interest, is reported as NoTarget against the given card.
            results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NoTarget, card, donkeyCell));
        }
    }

    public override string ToString() => $"Donkey, {base.ToString()}";
}
