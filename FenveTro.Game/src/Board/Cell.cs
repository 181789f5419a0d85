/*
 * A board cell at one hex with a settable terrain type and an optional Poi; its copy constructor,
 * which DeepClone also uses, clones the Poi, so copies share no Poi object.
 */
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace FenveTro.Game.Board;

public record Cell(Hex Hex) : Entity
{
    public Poi? Poi { get; set; }

    public ECellType Type { get; set; }

    public override string ToString()
    {
        return $"Hex={Hex}, {Type}, Poi={Poi}" + base.ToString();
    }

    public Cell DeepClone() => new(this);

    public Cell(Cell clone)
        : base(clone)
    {
        Hex = clone.Hex;
        Type = clone.Type;
        Poi = clone.Poi?.DeepClone();
    }
}
