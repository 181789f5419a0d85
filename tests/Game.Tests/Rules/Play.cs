using FenveTro.Game;
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Intents;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace Game.Tests.Rules;

/// <summary>
/// Drives a run through GameRuntime as the front end's Main does, keeping what it publishes.
/// </summary>
internal sealed class Play
{
    public GameRuntime Runtime { get; } = new();
    public CoreLoop CoreLoop { get; }
    public Request Request { get; private set; } = Request.s_Empty;
    public List<object> Events { get; } = [];

    public Play(ERobotType robot = ERobotType.Vintage, EDifficulty difficulty = EDifficulty.Easy, int seed = 7)
    {
        Runtime.Published += (_, e) =>
        {
            Events.Add(e.Payload);
            if (e.Payload is NextStepIssued { Step: { } step })
                Request = step;
        };
        CoreLoop = new CoreLoop(new SRandom((ulong)seed), new MatchParameters(robot, difficulty, seed));
        Runtime.Start(CoreLoop);
        // The robot starts on plain grass, free of interference, whatever the board put there.
        AvatarCell.Type = ECellType.Grass;
        foreach (var modifier in AvatarCell.Modifiers.ToArray())
            AvatarCell.RemoveModifier(modifier, []);
    }

    public Cell AvatarCell => CoreLoop.Board.Cells.Single(c => c.Poi is Avatar);

    public Avatar Avatar => (Avatar)AvatarCell.Poi!;

    /// <summary>
    /// Submits a command for the current request; returns the applied results, empty when rejected.
    /// </summary>
    public IReadOnlyList<Result> Submit(Func<Guid, Command> command)
    {
        Events.Clear();
        Runtime.Submit(command(Request.RequestId), CancellationToken.None);
        return Events.OfType<StepApplied>().SingleOrDefault()?.Results ?? [];
    }

    public EInvalidReason? Rejection => Events.OfType<StepRejected>().SingleOrDefault()?.Reason;

    /// <summary>
    /// The cell the given number of steps ahead of the avatar, made an empty cell of that type so a
    /// test can put what it needs there.
    /// </summary>
    public Cell Ahead(int steps = 1, ECellType type = ECellType.Grass)
    {
        var hex = AvatarCell.Hex;
        for (int i = 0; i < steps; i++)
            hex = hex.GetNeighbour(Avatar.Direction);
        var cell = CoreLoop.Board.Cells[CoreLoop.Board.FindCellIndex(hex)];
        cell.Type = type;
        cell.Poi = null;
        foreach (var modifier in cell.Modifiers.ToArray())
            cell.RemoveModifier(modifier, []);
        return cell;
    }

    public static Card Card(ECard id, params EModifierId[] modifiers)
    {
        var card = AvailableCards.Instance.Create(id);
        foreach (var modifier in modifiers)
            card.AddModifier(ModifyCard.Create(modifier, EModifierDuration.Permanent), []);
        return card;
    }

    /// <summary>
    /// Makes these cards the hand, puts them all on the tape through MoveCardsCommand and runs the
    /// program; returns the program's results.
    /// </summary>
    public IReadOnlyList<Result> RunTape(params Card[] cards)
    {
        CoreLoop.PatchDeck.AddRange(CoreLoop.Hand.Concat(CoreLoop.Tape));
        CoreLoop.PatchDeck.RemoveAll(cards.Contains);
        CoreLoop.Discard.RemoveAll(cards.Contains);
        CoreLoop.Hand.Clear();
        CoreLoop.Tape.Clear();
        CoreLoop.Hand.AddRange(cards);
        Submit(id => new MoveCardsCommand(id, [], cards.Select(c => c.CardId).ToArray()));
        Assert.Equal(cards, CoreLoop.Tape);
        return Submit(id => new RunProgramCommand(id));
    }

    /// <summary>
    /// Runs programs of one NoOp each until the round ends and the scoring request comes.
    /// </summary>
    public void FinishRound()
    {
        while (Request is ExecuteProgramRequest)
            RunTape(Card(ECard.NoOp));
    }
}
