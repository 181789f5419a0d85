/*
 * Checks a whole run through GameRuntime by driving it with the Play helper, which starts a
 * CoreLoop from a fixed seed and clears the cell under the robot. Each test submits commands
 * against the id of the current request and then checks the published events, the request that
 * follows and the CoreLoop state. Play.Submit clears Events before each command, so event
 * assertions only see what the last command published. The commands follow the run's phases:
 * FinishRound leads to scoring, NextAssignmentCommand draws a glitch, accepting or deferring it
 * leads to Improve, and PreviewProgramCommand starts the next round's programs.
 */
using FenveTro.Game;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;

namespace Game.Tests.Rules;

/// <summary>
/// A whole run through GameRuntime, step by step, as the front end drives it.
/// </summary>
public class RunTests
{
    [Fact]
    public void StartIssuesAProgramRequestWithADrawnHandForEveryRobotAndDifficulty()
    {
        // Every pair of robot type and difficulty gets a fresh Play, so each starting state is
        // checked separately.
        foreach (var robot in Enum.GetValues<ERobotType>())
        foreach (var difficulty in Enum.GetValues<EDifficulty>())
        {
            var play = new Play(robot, difficulty);
            var coreLoop = play.CoreLoop;

            // Start publishes exactly two events, in this order; the sequence comparison checks
            // both the count and the order.
            Assert.Equal([typeof(StateChanged), typeof(NextStepIssued)], play.Events.Select(e => e.GetType()));
            Assert.IsType<ExecuteProgramRequest>(play.Request);
            Assert.Equal(ERunPhase.ExecuteProgram, coreLoop.RunPhase);
            Assert.Equal(coreLoop.Currency.HandSize, coreLoop.Hand.Count);
            // Before any program runs, each card of the robot's deck is either in the hand or
            // still in the patch deck.
            Assert.Equal(coreLoop.Robot.Deck.Length, coreLoop.Hand.Count + coreLoop.PatchDeck.Count);
            Assert.Equal(coreLoop.Robot.ProgramCount, coreLoop.ProgramCount);
            Assert.Empty(coreLoop.Tape);
        }
    }

    [Fact]
    public void MoveCardsPutsHandCardsOnTheTapeInTheGivenOrder()
    {
        var play = new Play();
        var hand = play.CoreLoop.Hand.ToArray();
        var firstRequest = play.Request;

        // The first array lists the cards that stay in the hand and the second lists the tape in
        // order. For a hand [a, b, c, d] the tape becomes [b, a] and the hand becomes [c, d].
        var results = play.Submit(id => new MoveCardsCommand(id, hand.Skip(2).Select(c => c.CardId).ToArray(), [hand[1].CardId, hand[0].CardId]));

        Assert.Equal([hand[1], hand[0]], play.CoreLoop.Tape);
        Assert.Equal(hand.Skip(2), play.CoreLoop.Hand);
        Assert.Contains(results, r => r is TapeResult);
        Assert.Equal([typeof(StepApplied), typeof(StateChanged), typeof(NextStepIssued)], play.Events.Select(e => e.GetType()));
        Assert.IsType<ExecuteProgramRequest>(play.Request);
        // Each applied step issues a request with a new id, so the previous id goes stale.
        Assert.NotEqual(firstRequest.RequestId, play.Request.RequestId);
    }

    [Fact]
    public void RunProgramMovesTheRobotAndSpendsEnergy()
    {
        var play = new Play();
        var start = play.AvatarCell;
        // Ahead empties the cell in front of the robot, so Move has a free grass target.
        var target = play.Ahead();
        var energy = play.CoreLoop.Currency.Energy;
        var move = Play.Card(ECard.Move);

        var results = play.RunTape(move);

        Assert.IsType<Avatar>(target.Poi);
        Assert.Null(start.Poi);
        // Playing one Move card costs CardPlayEnergyCost exactly once.
        Assert.Equal(energy - Balancing.Instance.CardPlayEnergyCost, play.CoreLoop.Currency.Energy);
        Assert.Contains(results, r => r is RunCardResult run && run.Card == move);
        Assert.Contains(results, r => r is PoiResult { Poi: Avatar } poi && poi.Hex == target.Hex);
        Assert.Equal(1, play.CoreLoop.PathLength);
        Assert.Empty(play.CoreLoop.Tape);
        Assert.Contains(move, play.CoreLoop.Discard);
        // Each run of the tape uses up one of the round's programs, and the played card goes to
        // the discard pile.
        Assert.Equal(play.CoreLoop.Robot.ProgramCount - 1, play.CoreLoop.ProgramCount);
        Assert.IsType<ExecuteProgramRequest>(play.Request);
    }

    [Fact]
    public void TheRoundEndsInScoringWhenTheProgramsRunOut()
    {
        var play = new Play();

        // The loop starts at 1, so it runs ProgramCount - 1 programs and leaves one. For a
        // ProgramCount of 3, two runs still end at a program request and the third run ends the
        // round.
        for (int i = 1; i < play.CoreLoop.Robot.ProgramCount; i++)
            play.RunTape(Play.Card(ECard.NoOp));
        Assert.IsType<ExecuteProgramRequest>(play.Request);
        var energy = play.CoreLoop.Currency.Energy;
        play.RunTape(Play.Card(ECard.NoOp));

        Assert.IsType<ScoringRequest>(play.Request);
        Assert.Equal(ERunPhase.Scoring, play.CoreLoop.RunPhase);
        // After the final NoOp run, energy is expected to be the earlier value plus both the NoOp
        // replenish and the end-of-program replenish.
        Assert.Equal(energy + Balancing.Instance.CardNoOpEnergyReplenish + Balancing.Instance.EndOfProgramEnergyReplenish, play.CoreLoop.Currency.Energy);
        Assert.DoesNotContain(play.Events, e => e is GameOver);
    }

    [Fact]
    public void AWonRoundIsGameOver()
    {
        var play = new Play();
        // Marking every shed as fully supplied before the first program makes a single NoOp run
        // enough for the test to expect scoring and GameOver.
        foreach (var shed in play.CoreLoop.Board.Cells.Select(c => c.Poi).OfType<Shed>())
            shed.Received = shed.Requested;

        play.RunTape(Play.Card(ECard.NoOp));

        Assert.IsType<ScoringRequest>(play.Request);
        Assert.IsType<GameOver>(play.Events.Last());
    }

    [Fact]
    public void AnAcceptedGlitchAppliesAndADeferredOneCostsMoreEachTime()
    {
        var play = new Play();
        var glitches = play.CoreLoop.GlitchDeck;
        // Pointing NextGlitch at Gravity's index makes the next draw Gravity, whatever order the
        // seed gave the glitch deck.
        play.CoreLoop.NextGlitch = Array.FindIndex(glitches, g => g.Id == ECard.Gravity);
        play.FinishRound();

        play.Submit(id => new NextAssignmentCommand(id));
        var draw = Assert.IsType<DrawGlitchRequest>(play.Request);
        Assert.Equal(ECard.Gravity, draw.Card.Id);
        // While a glitch is being drawn, the hand, the tape and the discard pile are all empty.
        Assert.Empty(play.CoreLoop.Hand.Concat(play.CoreLoop.Tape).Concat(play.CoreLoop.Discard));
        var maxCarry = play.CoreLoop.Currency.MaxCarry;

        var results = play.Submit(id => new AcceptCardCommand(id));

        Assert.Contains(results, r => r is RunCardResult { Card.Id: ECard.Gravity });
        Assert.Contains(play.CoreLoop.Robot.Modifiers, m => m is GravityModifier);
        Assert.Equal(maxCarry - Balancing.Instance.GravityMaxCarryPenalty, play.CoreLoop.Currency.MaxCarry);
        Assert.IsType<ImproveRequest>(play.Request);

        // Each of the two later rounds defers its glitch, and the energy drop across
        // DeferCardCommand is recorded as that defer's cost.
        var deferCosts = new List<int>();
        for (int round = 0; round < 2; round++)
        {
            play.Submit(id => new PreviewProgramCommand(id));
            play.FinishRound();
            play.Submit(id => new NextAssignmentCommand(id));
            var next = play.CoreLoop.NextGlitch;
            var energy = play.CoreLoop.Currency.Energy;

            play.Submit(id => new DeferCardCommand(id));

            deferCosts.Add(energy - play.CoreLoop.Currency.Energy);
            // Deferring moves NextGlitch on by one and wraps around. With five glitches, index 4
            // becomes 0.
            Assert.Equal((next + 1) % glitches.Length, play.CoreLoop.NextGlitch);
            Assert.IsType<ImproveRequest>(play.Request);
        }
        // The first defer costs 1 and the second costs 3. The earlier accept does not count toward
        // DeferGlitchCount.
        Assert.Equal([1, 3], deferCosts);
        Assert.Equal(2, play.CoreLoop.DeferGlitchCount);
    }

    [Fact]
    public void ImproveBuysRerollsGamblesOverflowsAndStartsTheNextRound()
    {
        // The helper sets energy to 100, so no purchase below fails for lack of energy.
        var play = ImprovingPlay();
        var coreLoop = play.CoreLoop;

        var bought = coreLoop.Shop[0];
        var energy = coreLoop.Currency.Energy;
        var results = play.Submit(id => new BuyCardsCommand(id, 0));
        Assert.Contains(bought, coreLoop.PatchDeck);
        Assert.DoesNotContain(bought, coreLoop.Shop);
        Assert.Equal(energy - bought.ShopCost, coreLoop.Currency.Energy);
        Assert.Contains(results, r => r is ShopResult shop && !shop.Shop.Contains(bought));
        Assert.IsType<ImproveRequest>(play.Request);

        var offer = coreLoop.Shop.ToArray();
        energy = coreLoop.Currency.Energy;
        play.Submit(id => new RerollCommand(id));
        play.Submit(id => new RerollCommand(id));
        Assert.Equal(Balancing.Instance.ShopSize, coreLoop.Shop.Count);
        Assert.Empty(coreLoop.Shop.Intersect(offer));
        // The two rerolls cost 1 and then 2, which is 3 in total.
        Assert.Equal(energy - 1 - 2, coreLoop.Currency.Energy);

        var deckSize = coreLoop.PatchDeck.Count;
        play.Submit(id => new StartGamblingCommand(id));
        Assert.IsType<GambleRequest>(play.Request);
        Assert.Equal(Balancing.Instance.GambleBoosterSize, coreLoop.BoosterPack.Count);
        // The booster pack never holds a Common card.
        Assert.DoesNotContain(coreLoop.BoosterPack, c => c.Rarity == ERarity.Common);
        var picked = coreLoop.BoosterPack[2];
        energy = coreLoop.Currency.Energy;
        play.Submit(id => new BuyCardsCommand(id, 2));
        Assert.Contains(picked, coreLoop.PatchDeck);
        // Picking from the booster costs no energy, and one gamble per Improve turns CanGamble
        // off.
        Assert.Equal(energy, coreLoop.Currency.Energy);
        Assert.IsType<ImproveRequest>(play.Request);
        Assert.False(coreLoop.CanGamble);

        play.Submit(id => new StartBufferOverflowCommand(id));
        Assert.IsType<BufferOverflowRequest>(play.Request);
        // The buffer overflow deals a full hand from the patch deck.
        Assert.Equal(coreLoop.Currency.HandSize, coreLoop.Hand.Count);
        var destroyed = coreLoop.Hand[0];
        play.Submit(id => new DestroyCardCommand(id, 0));
        Assert.Empty(coreLoop.Hand);
        Assert.DoesNotContain(destroyed, coreLoop.PatchDeck);
        // The deck size was read before gambling. The booster pick adds one card and the destroyed
        // card removes one, while the rest of the hand goes back to the deck, so the count matches
        // again.
        Assert.Equal(deckSize, coreLoop.PatchDeck.Count);
        Assert.IsType<ImproveRequest>(play.Request);
        Assert.False(coreLoop.CanBufferOverflow);

        play.Submit(id => new PreviewProgramCommand(id));
        Assert.IsType<ExecuteProgramRequest>(play.Request);
        // Leaving Improve resets the program count and deals a new hand.
        Assert.Equal(coreLoop.Robot.ProgramCount, coreLoop.ProgramCount);
        Assert.Equal(coreLoop.Currency.HandSize, coreLoop.Hand.Count);
    }

    [Fact]
    public void TheBoosterAndTheBufferOverflowCanBeLeftWithoutAPick()
    {
        var play = ImprovingPlay();
        var coreLoop = play.CoreLoop;
        // A set is used because only membership is compared later, not order.
        var deck = coreLoop.PatchDeck.ToHashSet();

        play.Submit(id => new StartGamblingCommand(id));
        play.Submit(id => new StopGamblingCommand(id));
        Assert.IsType<ImproveRequest>(play.Request);

        play.Submit(id => new StartBufferOverflowCommand(id));
        play.Submit(id => new StopBufferOverflowCommand(id));
        Assert.IsType<ImproveRequest>(play.Request);
        Assert.Empty(coreLoop.Hand);
        // Leaving the overflow without destroying a card returns the whole hand, so the deck holds
        // exactly the cards it held before.
        Assert.True(deck.SetEquals(coreLoop.PatchDeck));

        play.Submit(id => new StartGamblingCommand(id));
        // Leaving the booster without a pick still uses up the gamble, so a second start is
        // rejected.
        Assert.Equal(EInvalidReason.Invalid, play.Rejection);
    }

    [Fact]
    public void StaleMistypedAndInvalidCommandsAreRejectedAndChangeNothing()
    {
        var play = new Play();
        var coreLoop = play.CoreLoop;
        // This id is taken before MoveCardsCommand applies, so the id is stale afterwards.
        var stale = play.Request.RequestId;
        var hand = coreLoop.Hand.ToArray();
        play.Submit(id => new MoveCardsCommand(id, hand.Skip(1).Select(c => c.CardId).ToArray(), [hand[0].CardId]));
        var state = Snapshot();

        // An unknown request id is rejected as NotFound, not as Invalid.
        play.Submit(_ => new RunProgramCommand(stale));
        Assert.Equal(EInvalidReason.NotFound, play.Rejection);
        // Reroll only belongs to Improve, so it is invalid while a program request is open.
        play.Submit(id => new RerollCommand(id));
        Assert.Equal(EInvalidReason.Invalid, play.Rejection);
        // A discard that names no hand indices is rejected.
        play.Submit(id => new DiscardCommand(id));
        Assert.Equal(EInvalidReason.Invalid, play.Rejection);
        // The first hand card is listed both in the hand and on the tape, so the move is invalid.
        play.Submit(id => new MoveCardsCommand(id, coreLoop.Hand.Select(c => c.CardId).ToArray(), [.. coreLoop.Tape.Select(c => c.CardId), coreLoop.Hand[0].CardId]));
        Assert.Equal(EInvalidReason.Invalid, play.Rejection);

        // Since Submit clears Events, this is only the last rejection, and it publishes no state
        // change or new request.
        Assert.Equal([typeof(StepRejected)], play.Events.Select(e => e.GetType()));
        Assert.Equal(state, Snapshot());

        play.FinishRound();
        play.Submit(id => new NextAssignmentCommand(id));
        play.Submit(id => new AcceptCardCommand(id));
        // The energy is one short of the first shop card's price, so the purchase must fail and
        // leave the energy and the offer unchanged.
        coreLoop.Currency.Energy = coreLoop.Shop[0].ShopCost - 1;
        var shop = coreLoop.Shop.ToArray();
        play.Submit(id => new BuyCardsCommand(id, 0));
        Assert.NotNull(play.Rejection);
        Assert.Equal(shop, coreLoop.Shop);
        Assert.Equal(shop[0].ShopCost - 1, coreLoop.Currency.Energy);

        // The snapshot joins the hand and tape card ids in order with the text of the currency,
        // the phase and the avatar's hex. It relies on how those values turn into strings.
        string Snapshot() => string.Join(";", coreLoop.Hand.Concat(coreLoop.Tape).Select(c => c.CardId)) + coreLoop.Currency + coreLoop.RunPhase + play.AvatarCell.Hex;
    }

    [Fact]
    public void DiscardSpendsEnergyAndRefillsTheHand()
    {
        var play = new Play();
        var coreLoop = play.CoreLoop;
        var discarded = new[] { coreLoop.Hand[0], coreLoop.Hand[3] };
        var energy = coreLoop.Currency.Energy;

        // The arguments are hand indices. The cards at 0 and 3 go to the discard pile in that
        // order, and the hand is refilled to HandSize from other cards.
        var results = play.Submit(id => new DiscardCommand(id, 0, 3));

        Assert.Equal(discarded, coreLoop.Discard);
        Assert.Equal(coreLoop.Currency.HandSize, coreLoop.Hand.Count);
        Assert.Empty(coreLoop.Hand.Intersect(discarded));
        // Each discarded card costs DiscardEnergyCost, so two cards cost twice that.
        Assert.Equal(energy - 2 * Balancing.Instance.DiscardEnergyCost, coreLoop.Currency.Energy);
        Assert.Contains(results, r => r is HandResult);
        Assert.Contains(results, r => r is DiscardResult);
    }

    /// <summary>
    /// A play at its first Improve request, with enough energy for everything there.
    /// </summary>
    private static Play ImprovingPlay()
    {
        // Finishing the round leads to scoring, and NextAssignmentCommand then draws a glitch.
        // Deferring the glitch opens Improve.
        var play = new Play();
        play.FinishRound();
        play.Submit(id => new NextAssignmentCommand(id));
        play.Submit(id => new DeferCardCommand(id));
        // Energy is set after the defer, so the defer's cost does not lower the 100.
        play.CoreLoop.Currency.Energy = 100;
        Assert.IsType<ImproveRequest>(play.Request);
        return play;
    }
}
