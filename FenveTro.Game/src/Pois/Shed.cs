/*
 * A Poi that counts goods requested and received, and derives what is still owed.
 */
using System;
using FenveTro.Game.Intents;
using FenveTro.Game.Robots;

namespace FenveTro.Game.Pois;

public record Shed : Poi
{
   public int Requested { get; set; }
   public int Received { get; set; }

   /// <summary>
   /// Clamped at zero, so over-delivery shows nothing left: Requested 3, Received 5 gives 0, not
   /// -2.
   /// </summary>
   public int Remaining => Math.Max(0, Requested - Received);
   public override string Tooltip => "Receives goods from crates";
   
   public override Shed DeepClone() => new Shed { Requested = Requested, Received = Received };
}
