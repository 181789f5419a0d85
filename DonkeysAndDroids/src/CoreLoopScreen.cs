/*
 * Hosts the core-loop UI. It looks up its sub-screens, board and currency bar by unique node name,
 * and TransitionScreen switches which sub-screen is shown, fading the previous one out on a tween
 * that the caller supplies. The public entry methods, such as Improve or ExecuteProgram, each
 * transition first and then configure the target screen. Results go to the current sub-screen
 * first, and any it declines are applied here to the board, the currency bar or the Improve deck.
 */
using System.Collections.Generic;
using System.Numerics;
using Godot;
using DonkeysAndDroids;
using FenveTro.Game.Cards;
using FenveTro.Game.Execution.Results;

public partial class CoreLoopScreen : Control, IScreen
{
	// Screens
	ProgramScreen m_ProgramScreen;
	DrawGlitch m_DrawGlitch;
	Improve m_Improve;
	Gamble m_CosmicRays;
	BufferOverflow m_BufferOverflow;

	BoardNode m_BoardNode;

	CurrencyBar m_CurrencyBar;

	// Buttons
	Button m_SeedButton;

	Button m_OptionsButton;

	/// <summary>
	/// The sub-screen now shown. It is null before the first transition and after Deactivate, and
	/// HandleResult uses it without a null check, so a transition must come first.
	/// </summary>
	IScreen m_CurrentScreen = null;

	public override void _Ready()
	{
		// Configure screens
		m_DrawGlitch = GetNode<DrawGlitch>("%Draw Glitch");
		m_Improve = GetNode<Improve>("%Improve");
		m_CosmicRays = GetNode<Gamble>("%Cosmic Rays");
		m_BufferOverflow = GetNode<BufferOverflow>("%Buffer Overflow");
		m_ProgramScreen = GetNode<ProgramScreen>("%Program");
		m_BoardNode = GetNode<BoardNode>("%BoardNode");
		m_CurrencyBar = GetNode<CurrencyBar>("%CurrencyBar");
		m_OptionsButton = GetNode<Button>("%OptionsButton");

		m_SeedButton = GetNode<Button>("%SeedButton");
		m_SeedButton.Pressed += OnSeedButtonPressed;
		m_OptionsButton.Pressed += OnOptionsButtonPressed;
	}

	void OnSeedButtonPressed()
	{
		// Copies the seed text shown on the button to the system clipboard.
		DisplayServer.ClipboardSet(Main.Instance.StringSeed);
	}
	/// <summary>
	/// Returns false when newScreen is already current and true otherwise, and re-enables inputs in
	/// both cases. The old screen's fade and Deactivate are only queued on the tween, so they run
	/// when the caller plays it, not during this call.
	/// </summary>
	public bool TransitionScreen<T>(T newScreen, Tween tween) where T : Control, IScreen
	{
		newScreen.EnableInputs();
		if (m_CurrentScreen == newScreen)
			return false;

		// Put the new screen above the BoardNode, but under the topbar
		newScreen.GetParent().MoveChild(newScreen, 1);

		// The old screen is captured before m_CurrentScreen is overwritten, so the queued callback
		// still acts on the old screen.
		Control oldControl = (Control)m_CurrentScreen;
		IScreen oldScreen = m_CurrentScreen;
		m_CurrentScreen = newScreen;

		newScreen.Modulate = new Color(1, 1, 1, 1);
		newScreen.Visible = true;
		newScreen.Activate();
		// With no previous screen there is nothing to fade, so the new screen simply appears.
		if (oldScreen == null)
			return true;

		tween.TweenProperty(oldControl, "modulate", new Color(0, 0, 0, 0), .25f);
		tween.TweenCallback(Callable.From(() =>
		{
			oldScreen.Deactivate();
			oldControl.Visible = false;
			// Restores full opacity after the fade, so the hidden screen does not keep an alpha of
			// 0.
			oldControl.Modulate = new Color(1, 1, 1, 1);
		}));
		return true;
	}

	public void EnableInputs()
	{
		m_SeedButton.Text = Main.Instance.StringSeed;
		m_CurrentScreen?.EnableInputs();
		m_BoardNode.Configure(Main.Instance.CoreLoop.Board);
		m_CurrencyBar.Configure(Main.Instance.CoreLoop, Main.Instance.CoreLoop.ProgramCount, Main.Instance.CoreLoop.Currency);
	}
	public void Activate()
	{
	}
	public void Deactivate()
	{
		// Hides and resets the sub-screen at once, with no tween, and clears it, so the next
		// TransitionScreen treats its target as the first screen.
		if (m_CurrentScreen is Control screenControl)
		{
			screenControl.Visible = false;
			screenControl.Modulate = new Color(1, 1, 1, 1);
			m_CurrentScreen.Deactivate();
			m_CurrentScreen = null;
		}
	}
	public void DisableInputs()
	{
		m_CurrentScreen?.DisableInputs();
	}

	public override void _Process(double delta)
	{
	}

	public override void _UnhandledInput(InputEvent @event)
	{
		if (@event is InputEventMouse mouse)
		{
			Control boardContainer = GetNode<Control>("%BoardViewPortContainer");
			// Only mouse events inside the board container are forwarded to the board's
			// SubViewport. If that viewport consumes one, it is also marked handled here so other
			// nodes ignore it.
			if (!boardContainer.GetGlobalRect().HasPoint(mouse.Position))
				return;
			
			SubViewport boardViewport = GetNode<SubViewport>("%BoardViewPort");
			boardViewport.PushInput(@event);
			
			if (boardViewport.IsInputHandled())
				GetViewport().SetInputAsHandled();
		}
	}

	void OnOptionsButtonPressed()
	{
		Main.Instance.OptionsMenu.ShowMenu();
	}

	public override void _UnhandledKeyInput(InputEvent @event)
	{
		// The options action opens the menu only while a sub-screen is active.
		if (@event.IsActionPressed("options") && (m_CurrentScreen != null))
		{
			Main.Instance.OptionsMenu.ShowMenu();
			GetViewport().SetInputAsHandled();
		}

	}

	public void DrawGlitch(Card card, Tween tween)
	{
		TransitionScreen(m_DrawGlitch, tween);
		m_DrawGlitch.Configure(card, tween);
	}

	public void Improve(Tween tween)
	{
		TransitionScreen(m_Improve, tween);
		m_Improve.Configure(Main.Instance.CoreLoop.Shop, Main.Instance.CoreLoop.PatchDeck, tween);
	}

	public bool HandleResult(Result result, Tween tween)
	{
		// The current sub-screen gets the first chance at the result. Only results it returns
		// false for fall through to the shared widgets below.
		if (m_CurrentScreen.HandleResult(result, tween))
			return true;

		switch (result)
		{
			case CellTypeResult cellTypeResult:
				m_BoardNode.Configure(cellTypeResult, tween);
				return true;
			case ModifyCellResult modifyCellResult:
				m_BoardNode.Configure(modifyCellResult, tween);
				return true;
			case PoiResult poiResult:
				m_BoardNode.Configure(poiResult, tween);
				return true;
			case CurrencyResult currencyResult:
				m_CurrencyBar.Configure(Main.Instance.CoreLoop, Main.Instance.CoreLoop.ProgramCount, currencyResult.NewCurrency, tween);
				return true;
			case ProgramResult programResult:
				m_CurrencyBar.Configure(Main.Instance.CoreLoop, programResult.NewProgram, Main.Instance.CoreLoop.Currency, tween);
				return true;
			case ModifyCardResult modifyCardResult:
				m_Improve.Deck.ModifyCard(modifyCardResult.Card, modifyCardResult.Modifier, tween);
				return true;
			case DeckResult deckResult:
				m_Improve.Deck.Configure(deckResult.Deck, tween);
				return true;
		}


		// A result type with no case is logged together with the current screen's type and
		// reported as unhandled.
		GD.Print($"Unhandled result {result.GetType().Name} in screen {m_CurrentScreen.GetType().Name}");
		return false;
	}

	public void CosmicRays(List<FenveTro.Game.Cards.Card> gambleCards, Tween tween)
	{
		TransitionScreen(m_CosmicRays, tween);
		m_CosmicRays.Configure(gambleCards, tween);

	}

	public void BufferOverflow(Tween tween)
	{
		TransitionScreen(m_BufferOverflow, tween);
		m_BufferOverflow.Configure(tween);
	}

	public void ExecuteProgram(Tween tween)
	{
		bool transitioned = TransitionScreen(m_ProgramScreen, tween);
		// When the program screen was already current, Configure gets null instead of the tween.
		m_ProgramScreen.Configure(transitioned ? tween : null);
	}
}
