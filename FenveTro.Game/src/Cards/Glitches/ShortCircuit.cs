/*
 * Card ShortCircuit: ModifyInstructionPermanently configured with the Unreliable modifier id.
 */
using FenveTro.Game.Data;

namespace FenveTro.Game.Cards.Glitches;

public record ShortCircuit()
    : ModifyInstructionPermanently(EModifierId.Unreliable, ECard.ShortCircuit);
