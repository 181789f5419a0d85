using System;
using System.Linq;
using Godot;
using FenveTro.Game;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;

namespace DonkeysAndDroids;

public partial class ProgramScreen : Control, IScreen
{
	private CardRow m_Hand;

	private CardRow m_Tape;

	private Button m_Execute;

	private Button m_Discard;

	private Button m_Sort;

	private Label m_TapeLabel;

	private Label m_HandLabel;

	private Node2D m_FlameBackground;

	private RunProgramCommand m_RunProgramCommand;
	private DiscardCommand m_DiscardCommand;

	public override void _Ready()
	{
		m_Hand = GetNode<CardRow>("%Hand");
		m_Tape = GetNode<CardRow>("%Tape");

		m_Execute = GetNode<Button>("%Execute");
		m_Discard = GetNode<Button>("%Discard");
		m_Sort = GetNode<Button>("%Sort");

		m_TapeLabel = GetNode<Label>("%TapeLabel");
		m_HandLabel = GetNode<Label>("%HandLabel");
		m_FlameBackground = GetNode<Node2D>("%FlameBackground");

		m_Execute.Pressed += OnExecutePressed;
		m_Discard.Pressed += OnDiscardPressed;
		m_Sort.Pressed += OnSortPressed;

		m_Hand.Connect(CardRow.SignalName.SelectionChanged, new Callable(this, MethodName.OnHandSelectionChanged));
		m_Hand.Connect(CardRow.SignalName.OrderChanged, new Callable(this, MethodName.OnOrderChanged));
		m_Tape.Connect(CardRow.SignalName.OrderChanged, new Callable(this, MethodName.OnOrderChanged));
	}

	private void OnOrderChanged()
	{
		// Sends the full new order of both rows, not a delta, so hand and tape are restated
		// together.
		UpdateLabels();
		Main.Instance.Execute(new MoveCardsCommand(Main.Instance.CurrentRequest.RequestId, m_Hand.OrderedCards.Select(c => c.CardId).ToArray(), m_Tape.OrderedCards.Select(c => c.CardId).ToArray()));
	}
	
	private void UpdateLabels()
	{
		// Shows used against allowed space, for example "3 / 5" for three cards on a tape of
		// length five.
		m_TapeLabel.Text = $"{m_Tape.OccupiedSpace} / {Main.Instance.CoreLoop.Currency.TapeLength}";
		m_HandLabel.Text = $"{m_Hand.OccupiedSpace} / {Main.Instance.CoreLoop.Currency.HandSize}";
		
		// The Discard button text shows the count of the patch deck.
		m_Discard.Text = Main.Instance.CoreLoop.PatchDeck.Count.ToString();
		m_Discard.TooltipText = $"Discard {m_Hand.SelectedCardIndices.Count()} instructions. Costs {Balancing.Instance.DiscardEnergyCost} each.";
	}

	private void OnHandSelectionChanged(CardControl[] cardControls)
	{
		// Rebuilt on every selection change while inputs are enabled, so Discard always sends the
		// currently selected hand indices, tied to the current request id. While they are disabled
		// the command stays null, and EnableInputs builds it from the selection.
		if (m_DiscardCommand != null)
			m_DiscardCommand = new DiscardCommand(Main.Instance.CurrentRequest.RequestId, m_Hand.SelectedCardIndices.ToArray());
		UpdateLabels();
	}

	private void OnExecutePressed()
	{
		Main.Instance.Execute(m_RunProgramCommand);
	}

	private void OnDiscardPressed()
	{
		Main.Instance.Execute(m_DiscardCommand);
	}

	private void OnSortPressed()
	{
		// Sorting reorders the hand on screen with its own tween, then sends the new order so the
		// game's hand matches the indices that Discard takes from the screen.
		m_Hand.Configure(CardRow.GetSortedCards(m_Hand.OrderedCards), GetTree().CreateTween());
		OnOrderChanged();
	}

	public void Deactivate()
	{
	}

	public void EnableInputs()
	{
		// ??= keeps a discard command already built from the current selection, and a new one takes
		// the selection too, so re-enabling inputs does not clear the chosen cards.
		m_RunProgramCommand ??= new RunProgramCommand(Main.Instance.CurrentRequest.RequestId);
		m_DiscardCommand ??= new DiscardCommand(Main.Instance.CurrentRequest.RequestId, m_Hand.SelectedCardIndices.ToArray());
		m_Sort.Disabled = false;
	}

	public void DisableInputs()
	{
		// Nulling the commands is what disables Execute and Discard on the next _Process.
		m_RunProgramCommand = null;
		m_DiscardCommand = null;
		m_Sort.Disabled = true;
	}

	public void Activate()
	{
	}

	public bool HandleResult(Result result, Tween tween)
	{
		// Returns true only for result types this screen displays, so the caller can route any
		// others elsewhere.
		switch (result)
		{
			case RunCardResult runCardResult:
				m_Tape.RunCard(runCardResult.Card, tween);
				UpdateLabels();
				return true;
			case ModifyCardResult modifyCardResult:
				switch (modifyCardResult.Location)
				{
					case ECardLocation.Tape:
						m_Tape.ModifyCard(modifyCardResult.Card, modifyCardResult.Modifier, tween);
						break;
					case ECardLocation.Hand:
						m_Hand.ModifyCard(modifyCardResult.Card, modifyCardResult.Modifier, tween);
						break;
				}
				// A location other than Tape or Hand changes no card but still refreshes the
				// labels.
				UpdateLabels();
				return true;
			case HandResult handResult:
				m_Hand.Configure(handResult.Hand, tween);
				UpdateLabels();
				return true;
			case TapeResult tapeResult:
				m_Tape.Configure(tapeResult.Tape, tween);
				UpdateLabels();
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Runs every frame, so the buttons follow whatever command fields are current. The null check
	/// skips frames that come before _Ready has looked up the nodes.
	/// </summary>
	public override void _Process(double delta)
	{
		if (m_Execute != null)
		{
			m_Execute.Disabled = m_RunProgramCommand == null;
			// Previews the run without executing it. If running would move the phase to Scoring,
			// the flame background and the tooltip mark this as the last program.
			if (m_RunProgramCommand?.Preview(Main.Instance.CoreLoop).Any((Result r) => r is RunPhaseResult { NewRunPhase: ERunPhase.Scoring }) == true)
			{
				m_FlameBackground.Visible = true;
				m_Execute.TooltipText = "Execute last program";
			}
			else
			{
				m_FlameBackground.Visible = false;
				m_Execute.TooltipText = "Execute";
			}
		}
		if (m_Discard != null)
		{
			// A discard command exists only while inputs are enabled, and it still has to pass
			// IsValid against the live core loop.
			m_Discard.Disabled = m_DiscardCommand == null || ! m_DiscardCommand.IsValid(Main.Instance.CoreLoop, out EInvalidReason _);
		}
	}

	public void Configure(Tween tween)
	{
		CoreLoop coreLoop = Main.Instance.CoreLoop;
		m_Tape.Configure(coreLoop.Tape, tween);
		m_Tape.MaxCards = coreLoop.Currency.TapeLength;
		m_Hand.Configure(coreLoop.Hand, tween);
		m_Hand.MaxCards = Main.Instance.CoreLoop.Currency.HandSize;
		// Fresh commands take the current request id. The discard command starts with an empty
		// selection.
		m_RunProgramCommand = new RunProgramCommand(Main.Instance.CurrentRequest.RequestId);
		m_DiscardCommand = new DiscardCommand(Main.Instance.CurrentRequest.RequestId, []);
		UpdateLabels();
	}
}
