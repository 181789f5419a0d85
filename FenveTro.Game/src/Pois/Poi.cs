/*
 * Base record for every Poi kind: tooltip text, tooltip modifiers and deep copy.
 */
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Pois;

public abstract record Poi
{
   public abstract string Tooltip { get; }
   public virtual Modifier[] TooltipModifiers => [];
   public abstract Poi DeepClone();
}
