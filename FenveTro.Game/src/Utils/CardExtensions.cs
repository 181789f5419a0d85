using FenveTro.Game.Cards;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Utils;

/// <summary>
/// Static utility class providing methods for card-related operations, including corruption-aware
/// indexing.
/// </summary>
public static class CardExtensions
{
    /// <summary>
    /// Determines the next card index in the tape,
    /// taking into account any corruption modifiers that may alter the traversal direction.
    /// </summary>
    /// <param name="cardIndex">
    /// The current card index in the tape.
    /// </param>
    /// <param name="coreLoop">
    /// The core loop containing the tape
    /// and its cards with potential modifiers that affect traversal.
    /// </param>
    /// <returns>
    /// The next valid card index after applying corruption logic;
    /// returns -1 if the resulting index is out of bounds.
    /// </returns>
    public static int NextIndexConsideringCorruption(this int cardIndex, CoreLoop coreLoop)
    {
        // Bounds check current index first
        if (cardIndex < 0 || cardIndex >= coreLoop.Tape.Count) return -1;

        // Find card
        var card = coreLoop.Tape[cardIndex];

        // The corrupted card does not have the source since it would be destroyed
        cardIndex = card.Modifiers.Any(m => m is CorruptModifierBase && m.DebuffSources.Count == 0)
            ? cardIndex - 1
            : cardIndex + 1;

        // Check bounds of next index before returning
        if (cardIndex < 0 || cardIndex >= coreLoop.Tape.Count) return -1;

        // A corrupted card with no debuff sources steps back one index instead of forward. Since
        // only a single index is examined per call, a caller walking the tape sees a run of such
        // cards as a backward walk; at index 0 the step lands on -1 and the walk ends.
        return cardIndex;
    }
}
