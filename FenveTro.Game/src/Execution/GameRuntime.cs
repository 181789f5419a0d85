using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Execution;

/// <summary>
/// What the runtime publishes; Payload is one of the records below.
/// </summary>
public record GameEvent(object Payload);

public record NextStepIssued(Request? Step);

public record StepApplied(IReadOnlyList<Result> Results);

public record StateChanged();

public record StepRejected(EInvalidReason Reason);

public record GameOver();

/// <summary>
/// Runs one core loop: it issues a request for each step, takes the player's commands for it and
/// publishes what happened, synchronously on the caller's thread.
/// </summary>
public class GameRuntime
{
    private CoreLoop? m_CoreLoop;
    private Request m_Request = Request.s_Empty;

    public event EventHandler<GameEvent>? Published;

    /// <summary>
    /// Begins the first round as PreviewProgramCommand would, then asks for the first program.
    /// </summary>
    public void Start(CoreLoop coreLoop)
    {
        m_CoreLoop = coreLoop;
        new PreviewProgramCommand(Guid.Empty).Execute(coreLoop, true, false);

        Publish(new StateChanged());
        IssueNextStep();
    }

    /// <summary>
    /// A command for another request, of the wrong type or invalid is rejected and changes nothing.
    /// </summary>
    public void Submit(Command command, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (m_CoreLoop == null)
            throw new InvalidOperationException("Start the runtime first.");

        if (!Accepts(command, out var reason))
        {
            Publish(new StepRejected(reason));
            return;
        }

        var results = command.Execute(m_CoreLoop, false, true);
        Publish(new StepApplied(results));
        Publish(new StateChanged());
        IssueNextStep();

        if (m_CoreLoop.RunPhase == ERunPhase.Scoring &&
            m_CoreLoop.Board.Cells.Select(c => c.Poi).OfType<Shed>().All(s => s.Remaining == 0))
            Publish(new GameOver());
    }

    private bool Accepts(Command command, out EInvalidReason reason)
    {
        reason = command.RequestId == m_Request.RequestId ? EInvalidReason.Invalid : EInvalidReason.NotFound;
        return command.RequestId == m_Request.RequestId &&
               m_Request.IsCommandCompatible(command) &&
               command.IsValid(m_CoreLoop!, out reason);
    }

    private void IssueNextStep()
    {
        var coreLoop = m_CoreLoop!;
        m_Request = coreLoop.RunPhase switch
        {
            ERunPhase.ExecuteProgram => ExecuteProgramRequest.Create(coreLoop),
            ERunPhase.Scoring => ScoringRequest.Create(coreLoop),
            ERunPhase.DrawGlitch => DrawGlitchRequest.Create(coreLoop),
            ERunPhase.Improve => ImproveRequest.Create(coreLoop),
            ERunPhase.Gamble => GambleRequest.Create(coreLoop),
            ERunPhase.BufferOverflow => BufferOverflowRequest.Create(coreLoop),
            _ => throw new InvalidOperationException($"No request for {coreLoop.RunPhase}.")
        };
        Publish(new NextStepIssued(m_Request));
    }

    private void Publish(object payload) => Published?.Invoke(this, new GameEvent(payload));
}
