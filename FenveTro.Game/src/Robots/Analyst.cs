/*
 * Analyst robot: builds its starting deck, attaches an AnalystModifier, and sets its currency to
 * the match defaults with the hand size shifted by a balancing delta.
 */
using System.Collections.Immutable;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Robots;

public record class Analyst : Robot
{
    /// <summary>
    /// Clones through the record copy constructor rather than the public one, so the constructor
    /// body below does not run again.
    /// </summary>
    protected override Analyst CreateInstance() => new Analyst(this);

    /// <summary>
    /// Starting deck of 21 cards: four each of Move, TurnRight, TurnLeft, Interact and NoOp, plus
    /// one AluminumHat.
    /// </summary>
    public Analyst(MatchParameters matchParameters) : base(ERobotType.Analyst, [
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
        ECard.NoOp,
        ECard.AluminumHat,
    ], 5)
    {
        AddModifier(new AnalystModifier(), []);
        var currency = CreateCurrency(matchParameters);
        // The with expression copies the match-based currency and overrides only HandSize: a base
        // of 5 and a delta of 1 give 6.
        Currency = currency with { HandSize = currency.HandSize + Balancing.Instance.AnalysisHandSizeDelta };
    }
}
