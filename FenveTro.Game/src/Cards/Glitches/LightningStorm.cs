/*
 * Passes modifier Unreliable and card LightningStorm to the shared base record.
 */
namespace FenveTro.Game.Cards.Glitches;

public record LightningStorm : ModifyInstructionsTemporarily
{
	public LightningStorm()
		: base(EModifierId.Unreliable, ECard.LightningStorm) { }
}
