/*
 * Passes modifier RaceCondition and card MeteorStorm to the shared base record.
 */
namespace FenveTro.Game.Cards.Glitches;

public record MeteorStorm : ModifyInstructionsTemporarily
{
	public MeteorStorm()
		: base(EModifierId.RaceCondition, ECard.MeteorStorm) { }
}
