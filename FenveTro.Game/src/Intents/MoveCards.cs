/*
 * Replaces the hand and tape with a caller-supplied arrangement of the same cards. IsValid accepts
 * only a rearrangement of exactly the current cards, and only during the ExecuteProgram phase. Run
 * then checks the summed OccupiedSpace of each side against HandSize and TapeLength. If both fit,
 * it refills the loop's lists and reports HandResult and TapeResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Intents
{
    public class MoveCards : Intent
    {
        public MoveCards(Card[] hand, Card[] tape) : base(0)
        {
            _hand = hand;
            _tape = tape;
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            // Space is the sum of OccupiedSpace, not the card count: hand cards of space 1 and 2
            // total 3 and are rejected when HandSize is 2. Both checks run before any list is
            // touched, so a rejection leaves hand and tape unchanged.
            var handSize = _hand.Select(c => c.OccupiedSpace).Sum();
            if (handSize > coreLoop.Currency.HandSize)
            {
                results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NoSpace, null, null));
                return;
            }
            var tapeSize = _tape.Select(c => c.OccupiedSpace).Sum();
            if (tapeSize > coreLoop.Currency.TapeLength)
            {
                results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NoSpace, null, null));
                return;
            }

            // The loop's lists end up holding the same card objects as the input arrays, in the
            // given order.
            coreLoop.Hand.Clear();
            coreLoop.Hand.AddRange(_hand);
            coreLoop.Tape.Clear();
            coreLoop.Tape.AddRange(_tape);
            results.Add(new HandResult(requestId, coreLoop.Hand.ToArray()));
            results.Add(new TapeResult(requestId, coreLoop.Tape.ToArray()));

            base.Run(requestId, coreLoop, newIntents, results);
        }

        public override bool IsValid(CoreLoop coreLoop)
        {
            if (!base.IsValid(coreLoop))
                return false;

            // The input must be a permutation of the current cards. Duplicates collapse in the
            // sets, so a card listed twice is caught by the lists holding more cards than the set.
            var inputCards = _hand.ToHashSet().Union(_tape).ToHashSet();
            var cards = coreLoop.Hand.Union(coreLoop.Tape).ToArray();

            if (inputCards.Count != cards.Length || _hand.Length + _tape.Length != cards.Length)
                return false;

            // Once the counts match, a card in the input that is not currently held means some
            // current card is absent, and this loop catches that.
            foreach (var card in cards)
            {
                if (!inputCards.Contains(card))
                    return false;
            }

            // The phase is checked only after the card comparison.
            return coreLoop.RunPhase == ERunPhase.ExecuteProgram;
        }

        public override bool Immune => true;

        public override string ToString()
        {
            return $"Rearrange, Hand={string.Join(", ", _hand.Select(c => c.Name))}, Tape={string.Join(", ", _tape.Select(c => c.Name))}, " + base.ToString();
        }

        private Card[] _hand;
        private Card[] _tape;
    }
}
