/*
 * Builds the Vintage robot. It has a plain twenty-card deck, five programs and currency taken
 * straight from the match difficulty, with no extra energy or modifiers.
 */
using FenveTro.Game.Cards;
using FenveTro.Game.GameState;

namespace FenveTro.Game.Robots;

public record Vintage : Robot
{
   protected override Vintage CreateInstance() => new Vintage(this);
   
   /// <summary>
   /// Four each of Move, TurnRight, TurnLeft and Interact, plus four NoOp. There is no special
   /// card, and the program count is 5.
   /// </summary>
   public Vintage(MatchParameters matchParameters) : base(
      ERobotType.Vintage,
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
         ECard.NoOp
      ],
      5)
   {
      // Takes the difficulty values unchanged, with carry and delivery starting at zero.
      Currency = CreateCurrency(matchParameters);
   }
}
