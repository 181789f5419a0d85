namespace FenveTro.Game.Cards.Glitches;

/// <summary>
/// Adds the RaceCondition modifier through the temporary instruction-modifying base.
/// </summary>
public record MeteorStorm : ModifyInstructionsTemporarily, IEquatable<MeteorStorm>
{
	public MeteorStorm()
		: base(EModifierId.RaceCondition, ECard.MeteorStorm) { }

	protected override Type EqualityContract => typeof(MeteorStorm);
}
