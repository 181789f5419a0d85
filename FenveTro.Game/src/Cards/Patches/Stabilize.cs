/*
 * Patch card that targets the card directly after itself on the tape and queues an ImmunizeCard
 * intent for it with a short-term duration. If this card is not on the tape, or it is the last
 * card, it adds an invalid-instruction result instead and queues nothing.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;


namespace FenveTro.Game.Cards.Patches;

public record Stabilize : PatchCard
{
	public Stabilize()
		: base(ECard.Stabilize, Balancing.Instance.StabilizeCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Legendary) { }

	protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
	{
		var currentIndex = coreLoop.Tape.IndexOf(this);
		if (currentIndex < 0)
		{
			results.Add(new InvalidInstructionResult(requestId, EInvalidReason.NotFound, this, avatarCell));
			return;
		}

		// For example, Stabilize at index 3 of a 4-card tape gives index 4, which is out of range,
		// so nothing is queued.
		var executingCardIndex = currentIndex + 1;
		if (executingCardIndex >= coreLoop.Tape.Count)
		{
			results.Add(new InvalidInstructionResult(requestId, EInvalidReason.OutOfBounds, this, avatarCell));
			return;
		}

		var executingCard = coreLoop.Tape[executingCardIndex];
		intents.Add(new ImmunizeCard(this, executingCard, EModifierId._Invalid, EModifierDuration.ShortTerm, canCorrupt: true));
	}

	public override string ToolTip => $"Temporarily nullifies all modifiers of the next card.";
}
