/*
 * Patch card that moves the avatar one cell in the direction it faces. The intent takes the
 * avatar's cell and Direction with a distance of 1. The fully qualified name tells the intent type
 * apart from this record.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Cards.Patches;

public sealed record Move : PatchCard
{
    public Move() : base(ECard.Move, Balancing.Instance.MoveCost, Balancing.Instance.CardPlayEnergyCost, ERarity.Common) { }

    protected override void CreateIntents(Cell avatarCell, Avatar avatar, CoreLoop coreLoop, Guid requestId, List<Intent> intents, List<Result> results)
    {
        intents.Add(new FenveTro.Game.Intents.Move(avatarCell, this, avatar.Direction, false, 1));
    }

    public override string ToolTip => "Move one cell forward if it's free";
}
