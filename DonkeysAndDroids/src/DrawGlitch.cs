/*
 * Shows one drawn card and lets the player accept or defer it, each button sending the matching
 * command for the current request to Main.Instance. Configure fills the card view, labels the
 * defer button with its estimated energy cost and rebuilds the deck row from the core loop's patch
 * deck. HandleResult queues its reactions on the caller's tween: a run-card result locks the
 * inputs, fades the background and card out and plays a sound, while deck and modify-card results
 * update the deck row. EnableInputs restores full opacity, because the run-card fade leaves the
 * screen transparent.
 */
using Godot;
using DonkeysAndDroids;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.Execution.Requests;
using FenveTro.Game.Cards;


public partial class DrawGlitch : Control, IScreen
{
	public CardRow Deck => m_Deck;

	private CardRow m_Deck;

	private CardControl m_CardControl;
	private Button m_AcceptButton;
	private Button m_DeferButton;
	private Control m_Background;


	public override void _Ready()
	{
		m_CardControl = GetNode<CardControl>("%Card");
		m_Background = GetNode<Control>("%Background");
		m_Deck = GetNode<CardRow>("%Deck");

		m_AcceptButton = GetNode<Button>("VBoxContainer/MarginContainer/HBoxContainer/AcceptButton");
		m_DeferButton = GetNode<Button>("VBoxContainer/MarginContainer/HBoxContainer/DeferButton");
		m_AcceptButton.Pressed += OnAcceptPressed;
		m_DeferButton.Pressed += OnDeferPressed;
	}


	private void OnDeferPressed()
	{
		Main.Instance.Execute(new DeferCardCommand(Main.Instance.CurrentRequest.RequestId));
	}


	private void OnAcceptPressed()
	{
		Main.Instance.Execute(new AcceptCardCommand(Main.Instance.CurrentRequest.RequestId));
	}


	public void Deactivate()
	{

	}


	public void EnableInputs()
	{
		// Alpha goes back to 1 here because the run-card branch of HandleResult tweens both the
		// background and the card to alpha 0; without this, a reused screen would stay invisible.
		m_Background.Modulate = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		m_CardControl.Modulate = new Color(1.0f, 1.0f, 1.0f, 1.0f);

		m_CardControl.Disabled = false;
		m_AcceptButton.Disabled = false;
		m_DeferButton.Disabled = false;
		m_Deck.Disabled = false;
	}


	public void DisableInputs()
	{
		// Unlike EnableInputs, this leaves modulate untouched, so the controls only stop taking
		// input.
		m_CardControl.Disabled = true;
		m_AcceptButton.Disabled = true;
		m_DeferButton.Disabled = true;
		m_Deck.Disabled = true;
	}


	public void Activate()
	{

	}


	public override void _Process(double delta)
	{

	}


	public void Configure(Card card, Tween tween)
	{
		m_CardControl.Configure(card, null);

		// This command is built only to ask the core loop for its cost and is never executed, so
		// CurrentRequest must already be set when Configure runs.
		int energy = new DeferCardCommand(Main.Instance.CurrentRequest.RequestId).EstimateEnergyCost(Main.Instance.CoreLoop);
		m_DeferButton.Text = $"Defer ({energy} energy)";

		// The row is first configured with an empty list and no tween, then filled with the sorted
		// patch deck using the caller's tween.
		Deck.Configure([], null, false, false);
		Deck.Configure(CardRow.GetSortedCards(Main.Instance.CoreLoop.PatchDeck), tween, false, false);

		Tooltip.Instance.Describe(card);
	}


	public bool HandleResult(Result result, Tween tween)
	{
		switch (result)
		{
			case RunCardResult runCardResult:
			{
				// Locking the inputs inside a tween callback makes it happen at that point in the
				// tween rather than as soon as the result arrives.
				tween.TweenCallback(Callable.From(() =>
				{
					m_CardControl.Disabled = true;
					m_AcceptButton.Disabled = true;
					m_DeferButton.Disabled = true;
					m_Deck.Disabled = true;
				}));
				tween.TweenProperty(m_Background, "modulate", new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.5d);
				tween.TweenCallback(Callable.From(()=> Main.Instance.Music.Play(MusicManager.ESound.Card)));

				m_CardControl.AnimateCard(tween);
				tween.TweenProperty(m_CardControl, "modulate", new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.5d);
				// Returning true marks the result as handled; any other result type falls through
				// and returns false.
				return true;
			}
			
			case DeckResult deckResult:
				Deck.Configure(CardRow.GetSortedCards(deckResult.Deck), tween, false, false);
				return true;		
			
			case ModifyCardResult modifyCardResult:
				Deck.ModifyCard(modifyCardResult.Card, modifyCardResult.Modifier, tween);
				return true;
		}

		return false;
	}
}
