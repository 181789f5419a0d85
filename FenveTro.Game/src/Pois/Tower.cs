/*
 * A Poi with an Active flag that starts true, and a tooltip that shows a permanent unreliable-cell
 * modifier.
 */
using FenveTro.Game.Data;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Pois;

public record Tower : Poi
{
   public bool Active { get; set; } = true;

   public override string Tooltip =>
      "While active, the interference from this tower causes nearby electronics to become unreliable. Can be deactivated.";

   /// <summary>
   /// A new array and modifier are built on each read of this property.
   /// </summary>
   public override Modifier[] TooltipModifiers =>
   [
      new UnreliableCellModifier(EModifierDuration.Permanent)
   ];
   public override Tower DeepClone() => new Tower { Active = Active };
}
