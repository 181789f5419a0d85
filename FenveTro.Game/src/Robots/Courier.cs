/*
 * Courier robot: builds a 20-card starting deck, sets its currency to the match defaults with one
 * more carry slot and one less tape length, then attaches a CourierOverspillModifier.
 */
using System.Collections.Immutable;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Robots;

public record class Courier : Robot
{
    /// <summary>
    /// Clones through the record copy constructor, so the constructor body below is not rerun.
    /// </summary>
    protected override Courier CreateInstance() => new Courier(this);
    
    /// <summary>
    /// Five Move cards, four each of TurnRight, TurnLeft and Interact, and three NoOp.
    /// </summary>
    public Courier(MatchParameters matchParameters) : base(ERobotType.Courier, [
        ECard.Move,
        ECard.Move,
        ECard.Move,
        ECard.Move,
        ECard.Move,
        ECard.TurnRight,
        ECard.TurnRight,
        ECard.TurnRight,
        ECard.TurnRight,
        ECard.TurnLeft,
        ECard.TurnLeft,
        ECard.TurnLeft,
        ECard.TurnLeft,
        ECard.Interact,
        ECard.Interact,
        ECard.Interact,
        ECard.Interact,
        ECard.NoOp,
        ECard.NoOp,
        ECard.NoOp,
    ], 5)
    {
        var currency = CreateCurrency(matchParameters);
        // Math.Max stops TapeLength from going negative: 4 becomes 3, but 0 stays 0. MaxCarry has
        // no cap, so 2 becomes 3.
        Currency = currency with { MaxCarry = currency.MaxCarry + 1, TapeLength = Math.Max(0, currency.TapeLength - 1) };
        AddModifier(new CourierOverspillModifier(), []);
    }
}
