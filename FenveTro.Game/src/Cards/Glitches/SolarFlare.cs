/*
 * Card SolarFlare: ModifyInstructionsTemporarily configured with the Corrupt modifier id.
 */
using FenveTro.Game.Data;

namespace FenveTro.Game.Cards.Glitches;

public record SolarFlare()
    : ModifyInstructionsTemporarily(EModifierId.Corrupt, ECard.SolarFlare);
