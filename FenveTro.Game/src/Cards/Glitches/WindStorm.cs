/*
 * Card WindStorm: ModifyInstructionsTemporarily configured with the Throttled modifier id.
 */
using FenveTro.Game.Data;

namespace FenveTro.Game.Cards.Glitches;

public record WindStorm()
    : ModifyInstructionsTemporarily(EModifierId.Throttled, ECard.WindStorm);
