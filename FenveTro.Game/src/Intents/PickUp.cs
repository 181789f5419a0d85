/*
 * Moves Amount units from a crate into the carried currency and reports the crate and currency.
 * The energy cost goes to the base constructor. IsValid caps Amount by the remaining carry
 * capacity, and Run rejects a zero Amount with NoAmount.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;
using System;
using System.Collections.Generic;

namespace FenveTro.Game.Intents
{
    public class PickUp : Intent
    {
        public PickUp(Cell neighbourCell, Crate crate, int amount, int energyCost) : base(energyCost)
        {
            _neighbourCell = neighbourCell;
            _crate = crate;
            Amount = amount;
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            // The zero check happens in Run rather than in IsValid, so it produces an
            // InvalidInstructionResult instead of a plain rejection.
            if (Amount == 0)
            {
                results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NoAmount, null, _neighbourCell));
                return;
            }

            coreLoop.Currency.Carry += Amount;
            _crate.Amount -= Amount;

            // The crate is reported at the neighbouring cell's hex, where it sits.
            results.Add(new PoiResult(requestId, new Board.Board(coreLoop.Board), _crate, _neighbourCell.Hex));
            results.Add(new CurrencyResult(requestId, coreLoop.Currency));

            base.Run(requestId, coreLoop, newIntents, results);
        }

        public override bool IsValid(CoreLoop coreLoop)
        {
            if (!base.IsValid(coreLoop))
                return false;

            // Amount may not exceed the free capacity: with MaxCarry 5 and Carry 3, at most 2
            // fits.
            if (Amount > coreLoop.Currency.MaxCarry - coreLoop.Currency.Carry)
                return false;

            return true;
        }

        public int Amount { get; set; }

        public override string ToString()
        {
            return $"Pick up {Amount}, " + base.ToString();
        }

        private Cell _neighbourCell;
        private Crate _crate;
    }
}
