/*
 * A Poi that holds an integer amount of goods. A deep clone copies only that amount.
 */
using FenveTro.Game.Cards;
using FenveTro.Game.Intents;
using FenveTro.Game.Robots;

namespace FenveTro.Game.Pois;

public record Crate : Poi
{
   public int Amount { get; set; }

   public override string Tooltip => "Goods from this crate can be picked up";

   public override Crate DeepClone() => new Crate { Amount = Amount };
}
