/*
 * Card Slipstream: ModifyInstructionPermanently configured with the RaceCondition modifier id.
 */
using FenveTro.Game.Data;

namespace FenveTro.Game.Cards.Glitches;

public record Slipstream()
    : ModifyInstructionPermanently(EModifierId.RaceCondition, ECard.Slipstream);
