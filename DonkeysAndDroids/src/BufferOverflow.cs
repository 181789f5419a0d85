using System;
using DonkeysAndDroids;
using Godot;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Results;

public partial class BufferOverflow : Control, IScreen
{
    private DestroyCardCommand? m_DestroyCardCommand;

    private CardRow? m_Hand;

    private Button? m_Remove;

    private Button? m_Skip;

    private StopBufferOverflowCommand? m_StopBufferOverflowCommand;

    public override void _Ready()
    {
        m_Hand = GetNode<CardRow>("%Hand");
        m_Remove = GetNode<Button>("%Remove");
        m_Remove.Pressed += OnRemovePressed;

        m_Skip = GetNode<Button>("%Skip");
        m_Skip.Pressed += OnSkipPressed;

        m_Hand.Connect(CardRow.SignalName.SelectionChanged, new Callable(this, nameof(OnSelectionChanged)));
    }

    private void OnSelectionChanged(CardControl[] selection)
    {
        // Removal needs exactly one selected card; zero or several clear the command so Remove
        // disables itself.
        if (selection.Length != 1)
        {
            m_DestroyCardCommand = null;
            return;
        }

        // The command carries the card's index in the hand's current order together with the id of
        // the current request.
        m_DestroyCardCommand = new DestroyCardCommand(Main.Instance.CurrentRequest!.RequestId, m_Hand!.OrderedCards.IndexOf(selection[0].Card));
    }

    private void OnRemovePressed()
    {
        Main.Instance.Execute(m_DestroyCardCommand!);
    }


    private void OnSkipPressed()
    {
        Main.Instance.Execute(m_StopBufferOverflowCommand!);
    }

    public void Deactivate()
    {
    }

    public void EnableInputs()
    {
        m_Remove!.Disabled = false;
        m_Skip!.Disabled = false;
    }

    public void DisableInputs()
    {
        m_Remove!.Disabled = true;
        m_Skip!.Disabled = true;
    }

    public void Activate()
    {
    }

    public bool HandleResult(Result result, Tween tween)
    {
        switch (result)
        {
            case HandResult hand:
                // Only hand updates are consumed here; returning false leaves other results to
                // another handler.
                m_Hand!.Configure(hand.Hand, tween, true, false);
                return true;
            default:
                return false;
        }
    }

    public override void _Process(double delta)
    {
        // Both buttons are recomputed every frame from command validity, which overrides whatever
        // EnableInputs or DisableInputs set; a null command keeps its button disabled.
        m_Skip!.Disabled = m_StopBufferOverflowCommand == null || !m_StopBufferOverflowCommand.IsValid(Main.Instance.CoreLoop!, out EInvalidReason _);
        m_Remove!.Disabled = m_DestroyCardCommand == null || !m_DestroyCardCommand.IsValid(Main.Instance.CoreLoop!, out EInvalidReason _);
    }

    public void Configure(Tween tween)
    {
        m_Hand!.Configure(Main.Instance.CoreLoop!.Hand, tween, false, false);

        // The skip command is bound to the request active at configure time, so Configure must run
        // again for each new request.
        m_StopBufferOverflowCommand = new StopBufferOverflowCommand(Main.Instance.CurrentRequest!.RequestId);
    }
}
