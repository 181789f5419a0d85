/*
 * Builds the Ranger robot: a fixed deck, five programs, difficulty-based currency with extra
 * energy, and a rest modifier.
 */
using System.Collections.Generic;
using FenveTro.Game.Cards;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Robots;

public record Ranger : Robot
{
   /// <summary>
   /// Uses the record copy constructor; Robot.DeepClone then sets Currency on the result.
   /// </summary>
   protected override Ranger CreateInstance() => new Ranger(this);
   
   /// <summary>
   /// Twenty cards: four each of Move, TurnRight, TurnLeft and Interact, three NoOp and one
   /// DetoxiumPrime. The program count is 5.
   /// </summary>
   public Ranger(MatchParameters matchParameters) : base(
      ERobotType.Ranger,
      [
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
         ECard.DetoxiumPrime
      ],
      5)
   {
      var currency = CreateCurrency(matchParameters);
      // Adds 2 energy on top of the difficulty value. For example, if the Easy energy were 10, a
      // Ranger would start with 12.
      Currency = currency with{ Energy = currency.Energy + 2 };
      // The modifier is added with an empty intent list.
      AddModifier(new RangerFertileRestModifier(), new List<Intent>());
   }
}
