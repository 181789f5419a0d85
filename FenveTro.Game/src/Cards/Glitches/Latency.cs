/*
 * Passes modifier Throttled and card Latency to the shared base record.
 */
namespace FenveTro.Game.Cards.Glitches;

public record Latency : ModifyInstructionPermanently
{
	public Latency()
		: base(EModifierId.Throttled, ECard.Latency) { }
}
