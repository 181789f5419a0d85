/*
 * Base record for robots. A robot has a type, a fixed deck, a program count and a mutable
 * Currency. Subclass constructors call CreateCurrency to set starting values from the match
 * difficulty. Cloning relies on each subclass to supply an instance through CreateInstance.
 */
using System.Collections.Immutable;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;

namespace FenveTro.Game.Robots;

/// <summary>
/// The Deck is immutable, so all clones share the same card list. ProgramCount is given by each
/// subclass.
/// </summary>
public abstract record Robot(ERobotType Type, ImmutableArray<ECard> Deck, int ProgramCount) : Entity
{
   /// <summary>
   /// A public field, not a property. Constructors and DeepClone assign it directly.
   /// </summary>
   public Currency Currency;
   
   /// <summary>
   /// Each subclass returns a copy of itself; Ranger and Vintage pass this to their copy
   /// constructors.
   /// </summary>
   protected abstract Robot CreateInstance();

   /// <summary>
   /// The subclass builds the copy first, then this robot's Currency is assigned onto it.
   /// </summary>
   public Robot DeepClone()
   {
      var clone = CreateInstance();
      clone.Currency = Currency;
      return clone;
   }

   /// <summary>
   /// Puts the robot type in front of the base record's text.
   /// </summary>
   public override string ToString() => $"{Type}" + base.ToString();
   
   /// <summary>
   /// Every difficulty other than Easy or Medium gets the Hard values. Carry and Delivery always
   /// start at zero.
   /// </summary>
   protected static Currency CreateCurrency(MatchParameters parameters)
   {
      // Four separate switches on the same difficulty pick energy, max carry, tape length and hand
      // size. For example, Medium takes all four Medium values.
      return new Currency(
         Energy: (
            parameters.Difficulty switch
            {
               EDifficulty.Easy => Balancing.Instance.RobotEasyEnergy,
               EDifficulty.Medium => Balancing.Instance.RobotMediumEnergy,
               _ => Balancing.Instance.RobotHardEnergy
            }
         ),
         MaxCarry: (
            parameters.Difficulty switch
            {
               EDifficulty.Easy => Balancing.Instance.EasyMaxCarry,
               EDifficulty.Medium => Balancing.Instance.MediumMaxCarry,
               _ => Balancing.Instance.HardMaxCarry
            }
         ),
         Carry: 0,
         Delivery: 0,
         TapeLength: (parameters.Difficulty switch
         {
            EDifficulty.Easy => Balancing.Instance.EasyTapeLength,
            EDifficulty.Medium => Balancing.Instance.MediumTapeLength,
            _ => Balancing.Instance.HardTapeLength
         }),
         HandSize: (parameters.Difficulty switch
         {
            EDifficulty.Easy => Balancing.Instance.EasyHandSize,
            EDifficulty.Medium => Balancing.Instance.MediumHandSize,
            _ => Balancing.Instance.HardHandSize,
         })
      );
   }
}
