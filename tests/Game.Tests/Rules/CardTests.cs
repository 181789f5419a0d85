/*
 * Each test builds a new Play, arranges terrain, points of interest and facing around the robot,
 * and runs a short tape of cards. It then checks the robot's cell, facing, currency or the
 * reported results. A failed instruction shows up as an InvalidInstructionResult with a reason.
 * Costs are written in terms of Balancing values, so the tests keep working when balance numbers
 * change.
 */
using FenveTro.Game;
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace Game.Tests.Rules;

/// <summary>
/// What each instruction does when a program runs it.
/// </summary>
public class CardTests
{
    /// <summary>
    /// The Move and Jump cases share one Play, so each case starts where the one before left the
    /// robot.
    /// </summary>
    [Fact]
    public void MoveStopsAtBlocksPoisAndTheEdgeWhileJumpsPassBlocks()
    {
        var play = new Play();
        var start = play.AvatarCell;
        play.Ahead().Type = ECellType.Blocked;
        var results = play.RunTape(Play.Card(ECard.Move));
        // A blocked cell ahead makes Move report Blocked and leaves the robot on its start cell.
        Assert.Contains(results, r => r is InvalidInstructionResult { Reason: EInvalidReason.Blocked });
        Assert.Same(start, play.AvatarCell);

        // The cell is not blocked here, only occupied by a crate, and Move still reports Blocked.
        play.Ahead().Poi = new Crate { Amount = 3 };
        results = play.RunTape(Play.Card(ECard.Move));
        Assert.Contains(results, r => r is InvalidInstructionResult { Reason: EInvalidReason.Blocked });

        play.Ahead().Type = ECellType.Blocked;
        var landing = play.Ahead(2);
        play.RunTape(Play.Card(ECard.Jump));
        Assert.Same(landing, play.AvatarCell);
        // The two failed moves add nothing to the path, and the jump over the blocked cell counts
        // as two cells.
        Assert.Equal(2, play.CoreLoop.PathLength);

        // A free cell at distance 4 from the centre is used as the edge; the robot is moved there
        // by hand.
        var edge = play.CoreLoop.Board.Cells.First(c => Hex.Distance(c.Hex, new Hex()) == 4 && c.Poi == null);
        var avatar = play.Avatar;
        play.AvatarCell.Poi = null;
        edge.Poi = avatar;
        // Picks the first direction whose neighbour has no board index, so the move must leave the
        // board.
        avatar.Direction = Enumerable.Range(0, 6).Select(d => (EDirection)d)
            .First(d => play.CoreLoop.Board.FindCellIndex(edge.Hex.GetNeighbour(d)) < 0);
        results = play.RunTape(Play.Card(ECard.Move));
        Assert.Contains(results, r => r is InvalidInstructionResult { Reason: EInvalidReason.OutOfBounds });
        Assert.Same(edge, play.AvatarCell);
    }

    [Fact]
    public void LeavingMudCostsMore()
    {
        var play = new Play();
        play.AvatarCell.Type = ECellType.Mud;
        play.Ahead();
        var energy = play.CoreLoop.Currency.Energy;

        play.RunTape(Play.Card(ECard.Move));

        // The cost is paid for the cell being left: one play cost plus the mud surcharge.
        Assert.Equal(energy - Balancing.Instance.CardPlayEnergyCost - Balancing.Instance.MudMoveEnergyCost, play.CoreLoop.Currency.Energy);
    }

    [Fact]
    public void TurnsChangeTheFacingBySixthsBothWays()
    {
        var play = new Play();
        play.Avatar.Direction = EDirection.Right;

        // Two left turns from Right reach TopLeft and one right turn reaches BottomRight, so each
        // turn is one of six directions.
        play.RunTape(Play.Card(ECard.TurnLeft), Play.Card(ECard.TurnLeft));
        Assert.Equal(EDirection.TopLeft, play.Avatar.Direction);

        play.Avatar.Direction = EDirection.Right;
        play.RunTape(Play.Card(ECard.TurnRight));
        Assert.Equal(EDirection.BottomRight, play.Avatar.Direction);
    }

    [Fact]
    public void InteractPicksUpFromACrateUpToTheCarryLimit()
    {
        var play = new Play();
        var crate = new Crate { Amount = 25 };
        play.Ahead().Poi = crate;
        var maxCarry = play.CoreLoop.Currency.MaxCarry;

        // With 25 in the crate, one Interact fills the carry up to MaxCarry and leaves 25 −
        // MaxCarry behind.
        play.RunTape(Play.Card(ECard.Interact));
        Assert.Equal(maxCarry, play.CoreLoop.Currency.Carry);
        Assert.Equal(25 - maxCarry, crate.Amount);

        // With the carry already full, a second pick-up reports NoAmount and the crate keeps its
        // amount.
        var results = play.RunTape(Play.Card(ECard.Interact));
        Assert.Contains(results, r => r is InvalidInstructionResult { Reason: EInvalidReason.NoAmount });
        Assert.Equal(25 - maxCarry, crate.Amount);
    }

    [Fact]
    public void InteractDeliversToAShedAndCountsTheOverspill()
    {
        var play = new Play();
        var shed = new Shed { Requested = 6, Received = 2 };
        play.Ahead().Poi = shed;
        var results = play.RunTape(Play.Card(ECard.Interact));
        // Interacting with nothing carried reports NoAmount.
        Assert.Contains(results, r => r is InvalidInstructionResult { Reason: EInvalidReason.NoAmount });

        play.CoreLoop.Currency.Carry = 7;
        play.RunTape(Play.Card(ECard.Interact));

        // Worked numbers: the shed needs 6 − 2 = 4, so 4 of the 7 carried go in, 3 stay carried,
        // Delivery becomes 4 and the 3 left over are counted as Overspill.
        Assert.Equal(6, shed.Received);
        Assert.Equal(3, play.CoreLoop.Currency.Carry);
        Assert.Equal(4, play.CoreLoop.Currency.Delivery);
        Assert.Equal(3, play.CoreLoop.Overspill);
    }

    [Fact]
    public void InteractRecruitsADonkeyForMoreCarry()
    {
        var play = new Play();
        var cell = play.Ahead();
        cell.Poi = new Donkey();
        var maxCarry = play.CoreLoop.Currency.MaxCarry;

        play.RunTape(Play.Card(ECard.Interact));

        // Recruiting sets HasDonkey, takes the donkey off its cell and raises MaxCarry by the
        // donkey bonus.
        Assert.True(play.CoreLoop.HasDonkey);
        Assert.Null(cell.Poi);
        Assert.Equal(maxCarry + Balancing.Instance.DonkeyMaxCarryBonus, play.CoreLoop.Currency.MaxCarry);
    }

    [Fact]
    public void InteractSwitchesATowerAndItsInterferenceOff()
    {
        var play = new Play();
        var beyond = play.Ahead(2);
        var cell = play.Ahead();
        var tower = new Tower();
        cell.Poi = tower;
        // The tower's own cell and the cell beyond both get Unreliable, as generation gives them.
        cell.AddModifier(new UnreliableCellModifier(EModifierDuration.Permanent), []);
        beyond.AddModifier(new UnreliableCellModifier(EModifierDuration.Permanent), []);

        play.RunTape(Play.Card(ECard.Interact));

        Assert.False(tower.Active);
        // After the switch-off, each cell keeps its single Unreliable modifier, with the tower
        // cell listed as its debuff source.
        Assert.All(new[] { cell, beyond }, c => Assert.Same(cell, c.Modifiers.Single().DebuffSources.Single()));

        // An inactive tower cannot be switched again, so the second Interact fails.
        var results = play.RunTape(Play.Card(ECard.Interact));
        Assert.Contains(results, r => r is InvalidInstructionResult);
    }

    [Theory]
    [InlineData(ECellType.Grass, 0)]
    [InlineData(ECellType.Fertile, 1)]
    [InlineData(ECellType.Dry, -1)]
    public void RestRestoresEnergyByTerrain(ECellType terrain, int bonus)
    {
        var play = new Play();
        play.AvatarCell.Type = terrain;
        var energy = play.CoreLoop.Currency.Energy;

        play.RunTape(Play.Card(ECard.Rest), Play.Card(ECard.NoOp));

        // Rest and NoOp each add the terrain bonus once, hence 2·bonus: +2 on Fertile, −2 on Dry,
        // nothing on Grass.
        Assert.Equal(energy + Balancing.Instance.CardRestEnergyReplenish + Balancing.Instance.CardNoOpEnergyReplenish + 2 * bonus, play.CoreLoop.Currency.Energy);
    }

    [Fact]
    public void RepeatRunsTheNextInstructionOnceMoreAndNeedsOne()
    {
        var play = new Play();
        var target = play.Ahead(2);
        play.Ahead();

        // Repeat runs the Move after it a second time, so the robot ends two cells ahead.
        play.RunTape(Play.Card(ECard.Repeat), Play.Card(ECard.Move));
        Assert.Same(target, play.AvatarCell);

        play.Ahead();
        var results = play.RunTape(Play.Card(ECard.Move), Play.Card(ECard.Repeat));
        // A Repeat at the end of the tape has nothing to repeat and reports OutOfBounds against
        // the Repeat card.
        Assert.Contains(results, r => r is InvalidInstructionResult { Reason: EInvalidReason.OutOfBounds, Card.Id: ECard.Repeat });
    }

    [Fact]
    public void ReasonAndRememberGrowHandAndTapeForGood()
    {
        var play = new Play();
        var currency = play.CoreLoop.Currency;

        // The growth shows only after FinishRound and is checked against the sizes read from
        // currency before the cards ran.
        play.RunTape(Play.Card(ECard.Reason), Play.Card(ECard.Remember));
        play.FinishRound();

        Assert.Equal(currency.HandSize + 1, play.CoreLoop.Currency.HandSize);
        Assert.Equal(currency.TapeLength + 1, play.CoreLoop.Currency.TapeLength);
    }

    [Fact]
    public void DetoxiumPrimeHealsTheCorruptCellAhead()
    {
        var play = new Play();
        var cell = play.Ahead();
        // With no Corrupt on the cell ahead, DetoxiumPrime reports NoTarget.
        var results = play.RunTape(Play.Card(ECard.DetoxiumPrime));
        Assert.Contains(results, r => r is InvalidInstructionResult { Reason: EInvalidReason.NoTarget });

        cell.AddModifier(new CorruptCellModifier(EModifierDuration.Permanent), []);
        results = play.RunTape(Play.Card(ECard.DetoxiumPrime));

        Assert.Empty(cell.Modifiers);
        // Healing removes the modifier and reports a ModifyCellResult for that cell's hex.
        Assert.Contains(results, r => r is ModifyCellResult { Modifier: EModifierId.Corrupt } m && m.Hex == cell.Hex);
    }
}
