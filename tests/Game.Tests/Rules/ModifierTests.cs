/*
 * Tests each modifier by setting up a Play, attaching the modifier to a card, cell or robot, or
 * bringing it in through a glitch, and checking energy, position, carry or reported results.
 * Random rules are tested by choosing a generator seed whose first draws fall on the wanted side
 * of a Balancing chance. That seed goes into CoreLoop.Random before the tape runs. AcceptGlitch
 * and RandomWhere at the end are the shared helpers. Several tests run more than one tape on the
 * same Play, so later checks depend on where the earlier tapes left the robot.
 */
using FenveTro.Game;
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace Game.Tests.Rules;

/// <summary>
/// Each modifier's rule, through the program, glitch or card that applies it.
/// </summary>
public class ModifierTests
{
    [Fact]
    public void CorruptInstructionsDoTheReverse()
    {
        // The robot is turned round to find the cell behind it, a crate of 4 is put there, and
        // then the robot is turned back.
        var play = new Play();
        var start = play.AvatarCell;
        var facing = play.Avatar.Direction;
        play.Avatar.Direction = facing.Opposite();
        var behind = play.Ahead();
        behind.Poi = new Crate { Amount = 4 };
        play.Avatar.Direction = facing;

        play.RunTape(
            Play.Card(ECard.Interact, EModifierId.Corrupt),
            Play.Card(ECard.TurnLeft, EModifierId.Corrupt),
            Play.Card(ECard.TurnRight));
        // The corrupt TurnLeft turns right, and the plain TurnRight turns right again, so two left
        // rotations bring the facing back.
        Assert.Equal(facing, play.Avatar.Direction.RotateLeft().RotateLeft());
        // The corrupt Interact acts on the cell behind, picking up all 4 from the crate.
        Assert.Equal(4, play.CoreLoop.Currency.Carry);

        play.Avatar.Direction = facing;
        behind.Poi = null;
        play.RunTape(Play.Card(ECard.Move, EModifierId.Corrupt));
        // With the crate cleared, the corrupt Move takes the robot backwards, off its start cell.
        Assert.Same(behind, play.AvatarCell);
        Assert.Null(start.Poi);
    }

    [Fact]
    public void EnteringCorruptGroundCorruptsTheRestOfTheTapeForTheRound()
    {
        var play = new Play();
        play.Ahead().AddModifier(new CorruptCellModifier(EModifierDuration.Permanent), []);
        var facing = play.Avatar.Direction;
        var turn = Play.Card(ECard.TurnLeft);

        var results = play.RunTape(Play.Card(ECard.Move), turn);

        // Stepping onto the corrupt cell reports a ModifyCardResult that puts Corrupt on the
        // TurnLeft later in the same tape.
        Assert.Contains(results, r => r is ModifyCardResult { Modifier: EModifierId.Corrupt, Card.Id: ECard.TurnLeft });
        // The turn now acts reversed, so the robot ends up facing one step to the right.
        Assert.Equal(facing.RotateRight(), play.Avatar.Direction);
        Assert.Contains(turn.Modifiers, m => m is CorruptCardModifier { Duration: EModifierDuration.Temporary });

        play.FinishRound();
        // The Temporary corruption is gone once the round ends.
        Assert.Empty(turn.Modifiers);
    }

    [Fact]
    public void UnreliableInstructionsSometimesFailButNeverWhileImmuneOrSwitchedOff()
    {
        // The three generators differ only in whether the first draw and the second draw fall
        // below UnreliableChance.
        var chance = Balancing.Instance.UnreliableChance;
        var failing = RandomWhere(r => r.NextSingle() < chance);
        var working = RandomWhere(r => r.NextSingle() >= chance && r.NextSingle() >= chance);
        var passThenFail = RandomWhere(r => r.NextSingle() >= chance && r.NextSingle() < chance);

        var play = new Play();
        var start = play.AvatarCell;
        play.Ahead();
        play.CoreLoop.Random = failing;
        var results = play.RunTape(Play.Card(ECard.Move, EModifierId.Unreliable));
        // With a failing first draw the unreliable Move reports Invalid and the robot stays.
        Assert.Contains(results, r => r is InvalidInstructionResult { Reason: EInvalidReason.Invalid, Card.Id: ECard.Move });
        Assert.Same(start, play.AvatarCell);

        play.CoreLoop.Random = working;
        play.RunTape(Play.Card(ECard.Move, EModifierId.Unreliable));
        Assert.NotSame(start, play.AvatarCell);

        // One roll for the whole instruction: the pick-up that follows an interaction does not roll again.
        play.Ahead().Poi = new Crate { Amount = 4 };
        play.CoreLoop.Random = passThenFail;
        play.RunTape(Play.Card(ECard.Interact, EModifierId.Unreliable));
        // With passThenFail, only the first draw decides the instruction, so the pick-up after the
        // interaction still takes all 4.
        Assert.Equal(4, play.CoreLoop.Currency.Carry);

        play.Ahead();
        var moved = play.AvatarCell;
        play.CoreLoop.Random = failing;
        play.RunTape(Play.Card(ECard.AluminumHat), Play.Card(ECard.Move, EModifierId.Unreliable));
        // The AluminumHat makes the next instruction immune, so the unreliable Move goes through
        // even on a failing draw.
        Assert.NotSame(moved, play.AvatarCell);

        // Interference from a tower on the cell the robot stands on, until the tower is off.
        play = new Play();
        // A second Play puts a tower ahead and Unreliable on both the tower cell and the robot's
        // own cell.
        var towerCell = play.Ahead();
        towerCell.Poi = new Tower();
        towerCell.AddModifier(new UnreliableCellModifier(EModifierDuration.Permanent), []);
        play.AvatarCell.AddModifier(new UnreliableCellModifier(EModifierDuration.Permanent), []);
        var facing = play.Avatar.Direction;
        play.CoreLoop.Random = failing;
        play.RunTape(Play.Card(ECard.TurnLeft));
        // Standing on an unreliable cell with a failing draw, a plain TurnLeft does nothing.
        Assert.Equal(facing, play.Avatar.Direction);
        play.CoreLoop.Random = passThenFail;
        play.RunTape(Play.Card(ECard.AluminumHat), Play.Card(ECard.TurnLeft));
        // With the hat in front, the turn happens even under interference.
        Assert.Equal(facing.RotateLeft(), play.Avatar.Direction);
        play.Avatar.Direction = facing;

        play.CoreLoop.Random = working;
        // The working draws let the Interact through, which switches the tower off.
        play.RunTape(Play.Card(ECard.Interact));
        play.CoreLoop.Random = failing;
        play.RunTape(Play.Card(ECard.TurnLeft));
        // Once the tower is off, even a failing draw no longer stops the turn.
        Assert.Equal(facing.RotateLeft(), play.Avatar.Direction);
    }

    [Fact]
    public void ThrottledCostsMoreAndOptimizedNothing()
    {
        var play = new Play();
        var cost = Balancing.Instance.CardPlayEnergyCost;
        var energy = play.CoreLoop.Currency.Energy;
        play.RunTape(Play.Card(ECard.TurnLeft, EModifierId.Throttled));
        // A throttled card costs twice the play cost.
        Assert.Equal(energy -= 2 * cost, play.CoreLoop.Currency.Energy);

        play.RunTape(Play.Card(ECard.NoOp, EModifierId.Throttled));
        // A throttled NoOp still gives its replenish but pays one play cost.
        Assert.Equal(energy += Balancing.Instance.CardNoOpEnergyReplenish - cost, play.CoreLoop.Currency.Energy);

        // Optimize passes over a card that is already optimized and still reaches the next one.
        play.RunTape(Play.Card(ECard.Optimize), Play.Card(ECard.TurnLeft, EModifierId.Optimized), Play.Card(ECard.TurnLeft));
        // Across the three cards the energy falls by a single play cost, so neither turn is
        // charged.
        Assert.Equal(energy - cost, play.CoreLoop.Currency.Energy);
    }

    [Fact]
    public void EffectiveInstructionsSometimesActTwiceForOneCost()
    {
        var play = new Play();
        var twoAhead = play.Ahead(2);
        play.Ahead();
        var energy = play.CoreLoop.Currency.Energy;
        play.CoreLoop.Random = RandomWhere(r => r.NextSingle() < Balancing.Instance.EffectiveChance);

        play.RunTape(Play.Card(ECard.Move, EModifierId.Effective));

        // An effective Move that draws below EffectiveChance moves two cells for one play cost.
        Assert.Same(twoAhead, play.AvatarCell);
        Assert.Equal(energy - Balancing.Instance.CardPlayEnergyCost, play.CoreLoop.Currency.Energy);

        play.Ahead();
        play.CoreLoop.Random = RandomWhere(r => r.NextSingle() >= Balancing.Instance.EffectiveChance);
        play.RunTape(Play.Card(ECard.Move, EModifierId.Effective));
        // When the draw misses, the Move acts only once: the path grows from 2 to 3.
        Assert.Equal(3, play.CoreLoop.PathLength);
    }

    [Fact]
    public void RaceConditionsSwapAndPersistentCardsComeBack()
    {
        var play = new Play();
        var target = play.Ahead();
        // The chosen draw is at or below RaceConditionChance, so the race condition fires.
        play.CoreLoop.Random = RandomWhere(r => r.NextSingle() <= Balancing.Instance.RaceConditionChance);
        var persistent = Play.Card(ECard.Move, EModifierId.Persistent);

        play.RunTape(Play.Card(ECard.TurnLeft, EModifierId.RaceCondition), persistent);

        // The swap runs the persistent Move before the turn, so the robot reaches the cell that
        // was ahead at the start.
        Assert.Same(target, play.AvatarCell);
        Assert.Contains(persistent, play.CoreLoop.Hand);
        // After running, the persistent card is back in the hand and not in the discard pile.
        Assert.DoesNotContain(persistent, play.CoreLoop.Discard);
    }

    [Fact]
    public void EfficientCardsTakeNoHandSpace()
    {
        var play = new Play();
        var hand = play.CoreLoop.Hand;
        // The first hand card goes to the patch deck and an efficient card takes its place.
        play.CoreLoop.PatchDeck.Add(hand[0]);
        hand[0] = Play.Card(ECard.Move, EModifierId.Efficient);

        play.Submit(id => new DiscardCommand(id, 1));

        // After the discard the hand holds one card more than HandSize, because the efficient card
        // takes no slot.
        Assert.Equal(play.CoreLoop.Currency.HandSize + 1, hand.Count);
    }

    [Fact]
    public void ImmunityCardsDisarmTheNextOrLaterInstructions()
    {
        var play = new Play();
        var ahead = play.Ahead();
        play.RunTape(Play.Card(ECard.Stabilize), Play.Card(ECard.Move, EModifierId.Corrupt));
        // Stabilize makes the next corrupt Move act normally, so the robot steps forward.
        Assert.Same(ahead, play.AvatarCell);

        // EM Field lasts the round; its immunity covers later programs too.
        var corrupt = Play.Card(ECard.Move, EModifierId.Corrupt);
        ahead = play.Ahead();
        play.RunTape(Play.Card(ECard.EMField), corrupt);
        Assert.Same(ahead, play.AvatarCell);
        // The current cell is kept so the reversed Move below can be checked against it.
        var behind = play.AvatarCell;
        ahead = play.Ahead();
        play.RunTape(corrupt);
        Assert.Same(ahead, play.AvatarCell);

        // A corrupt EM Field takes the immunity away again.
        play.RunTape(Play.Card(ECard.EMField, EModifierId.Corrupt), corrupt);
        // The corrupt EMField lifts the immunity, so the corrupt Move goes backwards to the cell
        // kept earlier.
        Assert.Same(behind, play.AvatarCell);

        play.FinishRound();
        // At the round's end the round-long immunity is removed, and the card's only modifier,
        // Corrupt, lists no debuff sources.
        Assert.DoesNotContain(corrupt.Modifiers, m => m is GlobalImmunityModifier);
        Assert.Empty(corrupt.Modifiers.Single().DebuffSources);

        var clock = Play.Card(ECard.AtomicClock);
        // Moving to the next round by deferring the glitch and previewing leads to a program that
        // can run.
        play.Submit(id => new NextAssignmentCommand(id));
        play.Submit(id => new DeferCardCommand(id));
        play.Submit(id => new PreviewProgramCommand(id));
        var results = play.RunTape(clock, Play.Card(ECard.NoOp, EModifierId.RaceCondition));
        var immune = results.OfType<ModifyCardResult>().First(r => r.Modifier == EModifierId.GlobalImmunity).Card;
        // AtomicClock gives GlobalImmunity to a card, and that card's RaceCondition lists the
        // clock as its debuff source.
        Assert.Contains(clock, immune.Modifiers.Single(m => m.Id == EModifierId.RaceCondition).DebuffSources);
    }

    [Fact]
    public void RainAndDroughtChangeTheTerrainForTheRound()
    {
        // Each glitch is listed with the terrain changes it may make.
        foreach (var (glitch, changes) in new[]
                 {
                     (ECard.Rain, new[] { (ECellType.Rocky, ECellType.Grass), (ECellType.Grass, ECellType.Fertile) }),
                     (ECard.Drought, new[] { (ECellType.Fertile, ECellType.Grass), (ECellType.Grass, ECellType.Dry) }),
                 })
        {
            // Seed 11 gives a board on which each of the two glitches changes at least one cell.
            var play = new Play(seed: 11);
            var before = play.CoreLoop.Board.Cells.ToDictionary(c => c.Hex, c => c.Type);

            AcceptGlitch(play, glitch);

            var changed = play.CoreLoop.Board.Cells.Where(c => c.Type != before[c.Hex]).ToArray();
            Assert.NotEmpty(changed);
            // Each changed cell must match one of that glitch's listed pairs and carry the
            // glitch's own modifier.
            Assert.All(changed, c => Assert.Contains((before[c.Hex], c.Type), changes));
            Assert.All(changed, c => Assert.Contains(c.Modifiers, m => m.Id == (glitch == ECard.Rain ? EModifierId.Rain : EModifierId.Drought)));

            play.FinishRound();
            // When the round ends, every cell is back to its type from before the glitch.
            Assert.All(play.CoreLoop.Board.Cells, c => Assert.Equal(before[c.Hex], c.Type));
        }
    }

    [Fact]
    public void PestLosesHalfOfEachDelivery()
    {
        var play = new Play();
        AcceptGlitch(play, ECard.Pest);
        var shed = new Shed { Requested = 20 };
        play.Ahead().Poi = shed;
        play.CoreLoop.Currency.Carry = 7;

        play.RunTape(Play.Card(ECard.Interact));

        // Worked numbers: of the 7 carried, half rounded down, 3, reaches the shed and is counted
        // as delivered, and none of the carry is left.
        Assert.Equal(3, shed.Received);
        Assert.Equal(3, play.CoreLoop.Currency.Delivery);
        Assert.Equal(0, play.CoreLoop.Currency.Carry);
    }

    [Fact]
    public void GravityLowersTheCarryAndMakesMovesDearerUntilTheRoundEnds()
    {
        var play = new Play();
        var maxCarry = play.CoreLoop.Currency.MaxCarry;
        AcceptGlitch(play, ECard.Gravity);
        // Accepting Gravity lowers MaxCarry by the penalty at once.
        Assert.Equal(maxCarry - Balancing.Instance.GravityMaxCarryPenalty, play.CoreLoop.Currency.MaxCarry);
        play.Ahead();
        var energy = play.CoreLoop.Currency.Energy;

        play.RunTape(Play.Card(ECard.Move));
        // Each move costs the play cost plus the Gravity surcharge.
        Assert.Equal(energy - Balancing.Instance.CardPlayEnergyCost - Balancing.Instance.GravityExtraMoveCost, play.CoreLoop.Currency.Energy);

        play.FinishRound();
        Assert.Equal(maxCarry, play.CoreLoop.Currency.MaxCarry);
        // After the round, MaxCarry is back to its old value and the robot has no modifiers left.
        Assert.Empty(play.CoreLoop.Robot.Modifiers);
    }

    [Fact]
    public void HeatWaveMakesEachProgramDearer()
    {
        var play = new Play();
        AcceptGlitch(play, ECard.HeatWave);
        var energy = play.CoreLoop.Currency.Energy;

        play.RunTape(Play.Card(ECard.TurnLeft));
        // One program costs the heat-wave penalty plus the card's play cost.
        Assert.Equal(energy -= Balancing.Instance.HeatWaveEnergyPenalty + Balancing.Instance.CardPlayEnergyCost, play.CoreLoop.Currency.Energy);

        // Interference fails the instruction, never the penalty.
        play.AvatarCell.AddModifier(new UnreliableCellModifier(EModifierDuration.Permanent), []);
        play.CoreLoop.Random = RandomWhere(r => r.NextSingle() < Balancing.Instance.UnreliableChance && r.NextSingle() < Balancing.Instance.UnreliableChance);
        play.RunTape(Play.Card(ECard.TurnLeft));
        // The instruction fails on the unreliable cell, and only the penalty is taken, with no
        // play cost.
        Assert.Equal(energy - Balancing.Instance.HeatWaveEnergyPenalty, play.CoreLoop.Currency.Energy);
    }

    [Fact]
    public void RobotTraitsPayForDeliveriesRestAndTheFirstDefer()
    {
        var courier = new Play(ERobotType.Courier);
        courier.Ahead().Poi = new Shed { Requested = 20 };
        courier.CoreLoop.Currency.Carry = 2;
        var energy = courier.CoreLoop.Currency.Energy;
        courier.RunTape(Play.Card(ECard.Interact));
        // A delivery costs the courier one play cost but gives back the courier replenish.
        Assert.Equal(energy - Balancing.Instance.CardPlayEnergyCost + Balancing.Instance.CourierEnergyReplenishOnDelivery, courier.CoreLoop.Currency.Energy);

        var ranger = new Play(ERobotType.Ranger);
        ranger.AvatarCell.Type = ECellType.Fertile;
        energy = ranger.CoreLoop.Currency.Energy;
        ranger.RunTape(Play.Card(ECard.NoOp));
        // A NoOp on fertile ground gives the ranger the NoOp replenish, the fertile rest bonus and
        // the ranger delta.
        Assert.Equal(energy + Balancing.Instance.CardNoOpEnergyReplenish + Balancing.Instance.FertileRestEnergyReplenish + Balancing.Instance.RangerFertileRestEnergyDelta, ranger.CoreLoop.Currency.Energy);

        var analyst = new Play(ERobotType.Analyst);
        var costs = new List<int>();
        var estimates = new List<int>();
        for (int round = 0; round < 2; round++)
        {
            analyst.FinishRound();
            analyst.Submit(id => new NextAssignmentCommand(id));
            energy = analyst.CoreLoop.Currency.Energy;
            // The estimate is taken before the defer is submitted, so it can be compared with the
            // energy the defer really costs.
            estimates.Add(new DeferCardCommand(analyst.Request.RequestId).EstimateEnergyCost(analyst.CoreLoop));
            analyst.Submit(id => new DeferCardCommand(id));
            costs.Add(energy - analyst.CoreLoop.Currency.Energy);
            analyst.Submit(id => new PreviewProgramCommand(id));
        }
        // Worked numbers: the first defer costs 1 + AnalysisEnergyDelta and the second costs 3,
        // and each estimate equals its cost.
        Assert.Equal([1 + Balancing.Instance.AnalysisEnergyDelta, 3], costs);
        Assert.Equal(costs, estimates);
    }

    [Fact]
    public void ShortTermModifiersEndWithTheProgramAndTemporaryOnesWithTheRound()
    {
        var play = new Play();
        var later = Play.Card(ECard.TurnLeft);
        var hatted = Play.Card(ECard.TurnLeft);

        play.RunTape(Play.Card(ECard.Potentiate), later);
        // Potentiate gives the card after it Effective with a Temporary duration.
        Assert.Contains(later.Modifiers, m => m is EffectiveModifier { Duration: EModifierDuration.Temporary });
        play.RunTape(Play.Card(ECard.AluminumHat), hatted);
        // The hat's effect is already gone from its card once the program ends.
        Assert.Empty(hatted.Modifiers);

        play.FinishRound();
        // The Temporary Effective lasts until the end of the round.
        Assert.Empty(later.Modifiers);
    }

    /// <summary>
    /// Ends the round, draws the given glitch and accepts it, then starts the next round.
    /// </summary>
    private static void AcceptGlitch(Play play, ECard glitch)
    {
        // Finishes the round, then sets NextGlitch to the glitch's index in the deck, so the next
        // assignment draws that glitch.
        play.FinishRound();
        play.CoreLoop.NextGlitch = Array.FindIndex(play.CoreLoop.GlitchDeck, g => g.Id == glitch);
        play.Submit(id => new NextAssignmentCommand(id));
        play.Submit(id => new AcceptCardCommand(id));
        play.Submit(id => new PreviewProgramCommand(id));
        // The three steps must leave a program ready to run; otherwise the helper fails the test.
        Assert.IsType<ExecuteProgramRequest>(play.Request);
    }

    /// <summary>
    /// The first random state whose next draws satisfy the condition.
    /// </summary>
    private static SRandom RandomWhere(Func<SRandom, bool> draws)
    {
        // Tries seeds upward from 1 and stops at the first whose draws satisfy the check.
        ulong seed = 1;
        while (!draws(new SRandom(seed)))
            seed++;
        // Because the check used its own generator, the one returned starts again at the first
        // draw and repeats the draws that were checked.
        return new SRandom(seed);
    }
}
