using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Intents;

namespace FenveTro.Game.Modifiers;

public record CorruptCellModifier(EModifierDuration Duration) : CorruptModifierBase(EModifierKind.Cell, Duration)
{
    protected override Modifier CreateInstance() => new CorruptCellModifier(Duration);

    public override string ToolTip => "Corrupted ground: instructions left on the tape become corrupt when the robot enters.";
}

/// <summary>
/// Interference, mostly around towers: acts while the avatar stands on the cell, and on the tape
/// when the robot enters.
/// </summary>
public record UnreliableCellModifier(EModifierDuration Duration) : UnreliableModifierBase(EModifierKind.Cell, Duration)
{
    protected override Modifier CreateInstance() => new UnreliableCellModifier(Duration);
}

/// <summary>
/// Weather changes its cell's type while it lasts, keeps the type it replaced and puts it back when
/// removed. A copy carries the replaced type, so cloning a cell changes nothing.
/// </summary>
public abstract record WeatherModifierBase(EModifierId Id, EModifierDuration Duration) : Modifier(EModifierKind.Cell, Id, Duration)
{
    public ECellType? Replaced { get; protected set; }

    protected abstract ECellType Change(ECellType type);

    public override void OnAdded(Entity owner, List<Intent> newIntents)
    {
        if (owner is not Cell cell || Replaced != null)
            return;

        Replaced = cell.Type;
        cell.Type = Change(cell.Type);
    }

    public override void OnRemoved(Entity owner, List<Intent> newIntents)
    {
        if (owner is Cell cell && Replaced is { } replaced)
            cell.Type = replaced;
    }
}

public record RainModifier(EModifierDuration Duration) : WeatherModifierBase(EModifierId.Rain, Duration)
{
    protected override Modifier CreateInstance() => new RainModifier(Duration) { Replaced = Replaced };

    protected override ECellType Change(ECellType type) => type switch
    {
        ECellType.Rocky => ECellType.Grass,
        ECellType.Grass => ECellType.Fertile,
        _ => type
    };

    public override string ToolTip => "Rain: rocky ground turns to grass and grass turns fertile.";
}

public record DroughtModifier(EModifierDuration Duration) : WeatherModifierBase(EModifierId.Drought, Duration)
{
    protected override Modifier CreateInstance() => new DroughtModifier(Duration) { Replaced = Replaced };

    protected override ECellType Change(ECellType type) => type switch
    {
        ECellType.Fertile => ECellType.Grass,
        ECellType.Grass => ECellType.Dry,
        _ => type
    };

    public override string ToolTip => "Drought: fertile ground turns to grass and grass dries out.";
}
