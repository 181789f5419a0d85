/*
 * Patch card that runs the next card on the tape in its own place by calling that card's
 * CreateIntents with the same cell, loop and lists. The next index comes from
 * CardExtensions.NextIndexConsideringCorruption rather than index + 1. Failures are added as
 * results with NotFound, OutOfBounds or AlreadyExecuted.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Cards.Patches;

public sealed record Repeat : PatchCard
{
    /// <summary>
    /// Holds the card being repeated while its CreateIntents runs, so a nested call through this
    /// instance that reaches the same card reports AlreadyExecuted instead of recursing.
    /// </summary>
    private readonly HashSet<Card> m_RepeatedCards = [];

    public Repeat() : base(ECard.Repeat, Balancing.Instance.RepeatCost, 0, ERarity.Legendary) { }

    protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        var tape = coreLoop.Tape;
        var index = tape.IndexOf(this);
        if (index < 0)
        {
            results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NotFound, this, avatarCell));
        }
        else
        {
            var next = CardExtensions.NextIndexConsideringCorruption(index, coreLoop);
            // A negative index or one past the end, such as a Repeat in the last tape slot, yields
            // OutOfBounds.
            if (next < 0 || next >= tape.Count)
            {
                results.Add(new InvalidInstructionResult(requestId, EInvalidReason.OutOfBounds, this, avatarCell));
            }
            else
            {
                var nextCard = tape[next];
                // Add returns false when the card is already in the set, which is the re-entry
                // case.
                if (!m_RepeatedCards.Add(nextCard))
                {
                    results.Add(new InvalidInstructionResult(requestId, EInvalidReason.AlreadyExecuted, this, avatarCell));
                }
                else
                {
                    nextCard.CreateIntents(avatarCell, coreLoop, requestId, intents, results);
                    // The card is removed afterwards so the same card can be repeated again on a
                    // later execution.
                    m_RepeatedCards.Remove(nextCard);
                }
            }
        }
    }

    public override string ToolTip => "Behaves exactly like the next instruction.";
}
