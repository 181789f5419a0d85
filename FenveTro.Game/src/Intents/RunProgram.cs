/*
 * Runs the placed program as one intent. Race conditions may first reorder the tape, then each
 * card runs against the avatar's cell on a modifier stack with the robot at the bottom. Afterwards
 * short-term modifiers are stripped, tape cards go back to hand or discard, and the program count
 * drops. The run then either moves to scoring or draws a new hand, with each change mirrored into
 * results.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;
using FenveTro.Game.Robots;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Intents
{
    public class RunProgram : Intent
    {
        public RunProgram() : base(0)
        {
        }

        /// <summary>
        /// Lazily yields every entity with its location in a fixed order: robot, deck, hand, tape,
        /// discard, then board cells.
        /// </summary>
        public static IEnumerable<(Entity entity, ECardLocation location)>
            CollectEntities(CoreLoop coreLoop)
        {
            yield return (coreLoop.Robot, ECardLocation.Robot);

            foreach (var card in coreLoop.PatchDeck)
                yield return (card, ECardLocation.Deck);

            foreach (var card in coreLoop.Hand)
                yield return (card, ECardLocation.Hand);

            foreach (var card in coreLoop.Tape)
                yield return (card, ECardLocation.Tape);

            foreach (var card in coreLoop.Discard)
                yield return (card, ECardLocation.Discard);

            foreach (var cell in coreLoop.Board.Cells)
                yield return (cell, ECardLocation.Board);
        }

        /// <summary>
        /// Keeps only modifiers whose duration matches exactly, along with the owning entity and
        /// location, so a removal can be reported against the right place.
        /// </summary>
        internal static IEnumerable<(Entity entity, Modifier modifier, ECardLocation location)>
            CollectModifiers(CoreLoop coreLoop, EModifierDuration duration)
        {
            foreach (var (entity, location) in CollectEntities(coreLoop))
            {
                foreach (var modifier in entity.Modifiers)
                {
                    if (modifier.Duration == duration)
                        yield return (entity, modifier, location);
                }
            }
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            var board = coreLoop.Board;

            // Raised first so the opening ProgramResult reports this run's number; the closing one
            // reports ProgramCount instead.
            coreLoop.ProgramsExecuted++;
            results.Add(new ProgramResult(requestId, coreLoop.ProgramsExecuted));

            // Create execution stack.
            ModifierStack executionStack = [];

            // Entities at the bottom.
            executionStack.Push(coreLoop.Robot);

            // Swap cards affected by race conditions.
            int tapeLength = Math.Min(coreLoop.Tape.Count, coreLoop.Currency.TapeLength);

            // Only the first tapeLength slots run, the smaller of the cards placed and the allowed
            // tape length.
            for (int tapeIndex = 0; tapeIndex < tapeLength; tapeIndex++)
            {
                var card = coreLoop.Tape[tapeIndex];

                // A race condition acts only while no debuff source is attached to it.
                if (!card.Modifiers.Any(m => m is { Id: EModifierId.RaceCondition, DebuffSources.Count: 0 }))
                    continue;

                // Triggers when the roll is at or below the chance; for example, a chance of 0.25
                // swaps on roughly a quarter of rolls.
                if (coreLoop.Random.NextSingle() <= Balancing.Instance.RaceConditionChance)
                {
                    // A negative index leaves the card in place. A card moved to a later slot is
                    // checked again when the loop reaches it.
                    int newTapeIndex = tapeIndex.NextIndexConsideringCorruption(coreLoop);
                    if (newTapeIndex >= 0)
                    {
                        // Reported before the swap, with a clone of the card then sitting in the
                        // target slot.
                        results.Add(new ModifyCardResult(
                            requestId,
                            coreLoop.Tape[newTapeIndex].DeepClone(),
                            EModifierId.RaceCondition,
                            ECardLocation.Tape));

                        (coreLoop.Tape[tapeIndex], coreLoop.Tape[newTapeIndex]) =
                            (coreLoop.Tape[newTapeIndex], coreLoop.Tape[tapeIndex]);

                        results.Add(new TapeResult(
                            requestId,
                            [.. coreLoop.Tape]));
                    }
                }
            }

            // Card are on top of the entity their on.
            // We assume there will always be an Avatar.
            for (int tapeIndex = 0; tapeIndex < tapeLength; tapeIndex++)
            {
                var card = coreLoop.Tape[tapeIndex];
                // Looked up on each pass so changes made by the previous card are seen. Single
                // throws unless exactly one cell holds an Avatar.
                Cell cell =
                    board.Cells.Single(c => c.Poi is Avatar);

                // While a card runs, the stack order is robot, cell, card, with the card on top;
                // the two pops below restore it.
                executionStack.Push(cell);
                executionStack.Push(card);

                results.Add(new RunCardResult(requestId, card));
                List<Intent> cardIntents = [];
                // The card's intents go into a private list that runs at once against the current
                // stack, not into newIntents.
                card.CreateIntents(cell, coreLoop, requestId, cardIntents, results);
                executionStack.Execute(requestId, coreLoop, cardIntents, results, false, true);

                coreLoop.InstructionsUsed += 1;

                executionStack.Pop();
                executionStack.Pop();
            }

            // Robot is at the bottom.
            executionStack.Pop();

            // ToArray materializes the lazy walk first, so removals do not change collections
            // still being enumerated.
            foreach (var (entity, modifier, location) in CollectModifiers(coreLoop, EModifierDuration.ShortTerm)
                                                           .ToArray())
            {
                RemoveModifier(entity, modifier, location);
            }

            // Every tape card is sorted, including any beyond tapeLength that never ran; only an
            // undebuffed PersistentModifier sends a card back to hand.
            foreach (var card in coreLoop.Tape)
            {
                bool permanent = card.Modifiers.Any(m => m is PersistentModifier && m.DebuffSources.Count == 0);
                if (!permanent)
                    coreLoop.Discard.Add(card);
                else
                    coreLoop.Hand.Add(card);
            }

            coreLoop.Tape.Clear();

            coreLoop.ProgramCount -= 1;

            results.Add(new CurrencyResult(
                requestId,
                coreLoop.Currency));

            results.Add(new HandResult(
                requestId,
                coreLoop.Hand.ToArray()));

            results.Add(new DiscardResult(
                requestId,
                coreLoop.Discard.ToArray()));

            results.Add(new ProgramResult(requestId, coreLoop.ProgramCount));
            results.Add(new TapeResult(requestId, coreLoop.Tape.ToArray()));
            results.Add(new DeckResult(requestId, coreLoop.PatchDeck.ToArray()));

            // The sum of an empty sequence is zero, so a board without sheds also counts as
            // complete.
            bool allShedsAreComplete = board.Cells
                                            .Select(c => c.Poi as Shed)
                                            .Where(s => s != null)
                                            .Sum(s => s!.Remaining) ==
                                       0;
            if (coreLoop.ProgramCount == 0 || coreLoop.PatchDeck.Count == 0 || coreLoop.Currency.Energy <= 0 ||
                allShedsAreComplete)
            {
                // Game Over.
                coreLoop.Currency.Energy += Balancing.Instance.EndOfProgramEnergyReplenish;
                coreLoop.RunPhase = ERunPhase.Scoring;

                // Remove temporary modifiers.
                foreach (var (entity, modifier, location) in CollectModifiers(coreLoop, EModifierDuration.Temporary)
                                                               .ToArray())
                {
                    RemoveModifier(entity, modifier, location);
                }

                // Resent because removing temporary modifiers may have changed the cards reported
                // above.
                results.Add(new HandResult(
                    requestId,
                    coreLoop.Hand.ToArray()));

                results.Add(new DiscardResult(
                    requestId,
                    coreLoop.Discard.ToArray()));

                results.Add(new TapeResult(requestId, coreLoop.Tape.ToArray()));
                results.Add(new DeckResult(requestId, coreLoop.PatchDeck.ToArray()));

                results.Add(new RunPhaseResult(requestId, coreLoop.RunPhase));
            }
            else
                coreLoop.DrawHand();

            base.Run(requestId, coreLoop, newIntents, results);
            return;

            // Reports by entity kind: cells with a board snapshot and hex, cards with a clone and
            // location, the robot with a bare result. Removal may add intents to newIntents.
            void RemoveModifier(Entity entity, Modifier modifier, ECardLocation location)
            {
                entity.RemoveModifier(modifier, newIntents);

                if (entity is Cell cell)
                    results.Add(new ModifyCellResult(requestId, new(coreLoop.Board), modifier.Id, cell.Hex));

                if (entity is Card card)
                    results.Add(new ModifyCardResult(requestId, card.DeepClone(), modifier.Id, location));

                if (entity is Robot)
                    results.Add(new ModifyRobotResult(requestId));
            }
        }

        public override bool IsValid(CoreLoop coreLoop)
        {
            if (!base.IsValid(coreLoop))
                return false;

            // Run itself leaves this phase by switching to Scoring when the game ends.
            return coreLoop.RunPhase == ERunPhase.ExecuteProgram;
        }

        public override bool Immune => true;

        public override string ToString() => "Run program, " + base.ToString();
    }
}
