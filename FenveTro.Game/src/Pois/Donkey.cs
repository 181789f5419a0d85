/*
 * A Poi with a facing direction. Its tooltip reads the carry bonus from the shared balancing data
 * on every access.
 */
using FenveTro.Game.Data;
using FenveTro.Game.Robots;

namespace FenveTro.Game.Pois;

public record Donkey : Poi
{
   public EDirection Direction { get; set; }
   public override string Tooltip => $"Increases carry capacity by {Balancing.Instance.DonkeyMaxCarryBonus}. Can be recruited.";
   
   public override Donkey DeepClone() => new Donkey { Direction = Direction };
}
