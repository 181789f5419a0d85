/*
 * Shop screen where the player picks one patch from a card row to buy, or stops gambling.
 * Configure fills the row and builds the stop command for the current request. Each selection
 * change rebuilds the buy command from the chosen card's position in the row. _Process re-checks
 * both commands against the core loop every frame and disables any button whose command is missing
 * or invalid, so it overrides EnableInputs on the next frame. A ShopResult refreshes the row.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using FenveTro.Game.Cards;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Results;


public partial class Gamble : Control, DonkeysAndDroids.IScreen
{
	private CardRow m_Patches;
	private Button m_Add;
	private Button m_Skip;

	private BuyCardsCommand m_BuyCardsCommand;
	private StopGamblingCommand m_StopGamblingCommand;


	public override void _Ready()
	{
		m_Patches = GetNode<CardRow>("%Patches");
		m_Add = GetNode<Button>("%Add");
		m_Add.Pressed += OnAddPressed;
		m_Skip = GetNode<Button>("%Skip");
		m_Skip.Pressed += OnSkipPressed;

		m_Patches.Connect(CardRow.SignalName.SelectionChanged, new Callable(this, MethodName.OnSelectionChanged));
	}


	private void OnSelectionChanged(CardControl[] selection)
	{
		// Only a selection of exactly one card yields a buy command; an empty or multiple
		// selection clears it, and _Process then disables Add.
		if (selection.Length != 1)
		{
			m_BuyCardsCommand =  null;
		}
		else
		{
			// Each index is the card's position in OrderedCards, so selecting the third card gives
			// [2].
			int[] selectedCards = selection.Select(c => m_Patches.OrderedCards.IndexOf(c.Card)).ToArray();
			m_BuyCardsCommand = new BuyCardsCommand(Main.Instance.CurrentRequest.RequestId, selectedCards);
		}
	}


	private void OnAddPressed()
	{
		Main.Instance.Execute(m_BuyCardsCommand);
	}


	private void OnSkipPressed()
	{
		Main.Instance.Execute(m_StopGamblingCommand);
	}


	public void Deactivate()
	{

	}


	public void EnableInputs()
	{
		m_Add.Disabled = false;
		m_Skip.Disabled = false;
	}


	public void DisableInputs()
	{
		m_Add.Disabled = true;
		m_Skip.Disabled = true;
	}

	public void Activate()
	{

	}

	public bool HandleResult(Result result, Tween tween)
	{
		switch (result)
		{
			case ShopResult shopResult:
				m_Patches.Configure(shopResult.Shop, tween, false, false);
				return true;
		}

		return false;
	}

	public override void _Process(double delta)
	{
		EInvalidReason _;
		// The invalid reason is discarded; only the validity result decides whether the button is
		// usable.
		m_Skip.Disabled = m_StopGamblingCommand == null || !m_StopGamblingCommand.IsValid(Main.Instance.CoreLoop, out _);
		m_Add.Disabled = m_BuyCardsCommand == null || !m_BuyCardsCommand.IsValid(Main.Instance.CoreLoop, out _);
	}

	public void Configure(List<Card> patches, Tween tween)
	{
		m_Patches.Configure(patches, tween, true, false);

		// The command is rebuilt on every Configure, so it carries the request id that is current
		// at that moment.
		m_StopGamblingCommand = new StopGamblingCommand(Main.Instance.CurrentRequest.RequestId);
	}
}
