/*
 * Base for glitch cards that fixes the card type to Glitch, the rarity to Common and both numeric
 * base arguments to zero. Intent creation is left to Card unless a subclass overrides it.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;


namespace FenveTro.Game.Cards.Glitches;

public record GlitchCard : Card
{
	public GlitchCard(ECard Id)
		:base(Id, ECardType.Glitch, ERarity.Common, 0, 0) { }

	public override void CreateIntents(Cell avatarCell, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
	{
		base.CreateIntents(avatarCell, coreLoop, requestId, intents, results);
	}

	public void Deconstruct(out ECard Id)
	{
		Id = this.Id;
	}
}
