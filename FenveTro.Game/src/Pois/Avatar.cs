/*
 * A Poi that keeps a facing direction, and carries it over when cloned.
 */
namespace FenveTro.Game.Pois;

public record Avatar : Poi
{
   public EDirection Direction { get; set; }
   public override string Tooltip => "The robot will execute instructions";
   
   public override Avatar DeepClone() => new Avatar { Direction = Direction };
}
