/*
 * Base record for patch-type cards. The public CreateIntents runs only when the cell holds an
 * Avatar. It calls Card's shared logic first, then the protected overload that subclasses
 * override.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Cards.Patches;

public record PatchCard : Card
{
    public PatchCard(ECard Id, int ShopCost, int PlayCost, ERarity Rarity) : base(Id, ECardType.Patch, Rarity, ShopCost, PlayCost) { }

    public override void CreateIntents(Cell avatarCell, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        // A null cell, or a cell without an avatar, produces no intents and no results.
        if (avatarCell?.Poi is not Avatar avatar) return;

        base.CreateIntents(avatarCell, coreLoop, requestId, intents, results);

        CreateIntents(avatarCell, avatar, coreLoop, requestId, intents, results);
    }

    /// <summary>
    /// The default adds nothing, so a subclass that does not override this has only the base Card
    /// behaviour.
    /// </summary>
    protected virtual void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results) { }
}
