/*
 * Builds a buffer overflow request, but first shuffles the core loop's deck and then draws a new
 * hand from it.
 */
using FenveTro.Game.GameState;

namespace FenveTro.Game.Execution.Requests;

public sealed record BufferOverflowRequest(
    Guid RequestId
) : Request(RequestId)
{
    public static BufferOverflowRequest Create(CoreLoop coreLoop)
    {
        // Shuffling before drawing means the new hand is drawn from the reshuffled order.
        coreLoop.ShuffleDeck();
        coreLoop.DrawHand();
        return new BufferOverflowRequest(Guid.NewGuid());
    }

    public override string ToString() => "Buffer overflow request";
}
