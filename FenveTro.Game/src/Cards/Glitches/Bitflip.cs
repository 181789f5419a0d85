/*
 * Passes modifier Corrupt and card Bitflip to the shared base record.
 */
namespace FenveTro.Game.Cards.Glitches;

public record Bitflip : ModifyInstructionPermanently
{
	public Bitflip()
		: base(EModifierId.Corrupt, ECard.Bitflip) { }
}
