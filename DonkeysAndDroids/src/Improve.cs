/*
 * Drives the shop screen, which holds a row of shop cards, the player's deck row and five action
 * buttons. Each button press sends one command tagged with the current request id to Main. The
 * rows change only when results come back through HandleResult or Configure. Buy is enabled by
 * comparing the shop selection against current energy. EnableInputs and DisableInputs switch all
 * controls together.
 */
using System.Collections.Generic;
using System.Linq;
using DonkeysAndDroids;
using Godot;
using FenveTro.Game;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Results;


public partial class Improve : Control, IScreen
{

    public CardRow Deck => m_Deck;

    private CardRow m_Deck;
    private CardRow m_ShopCards;
    private Button m_BuyButton;
    private Button m_CosmicRaysButton;
    private Button m_RerollButton;
    private Button m_BufferOverflowButton;
    private Button m_SkipButton;

    public override void _Ready()
    {
        // The % paths look up scene-unique node names, so these nodes must be marked unique in the
        // scene.
        m_ShopCards = GetNode<CardRow>("%Shop");
        m_Deck = GetNode<CardRow>("%Deck");
        m_BuyButton = GetNode<Button>("%BuyButton");
        m_CosmicRaysButton = GetNode<Button>("%CosmicRaysButton");
        m_RerollButton = GetNode<Button>("%RerollButton");
        m_BufferOverflowButton = GetNode<Button>("%BufferOverflowButton");
        m_SkipButton = GetNode<Button>("%SkipButton");

        // Buy starts disabled because no shop card is selected yet.
        m_BuyButton.Disabled = true;

        m_BuyButton.Pressed += OnBuyButtonPressed;
        m_CosmicRaysButton.Pressed += OnCosmicRaysButtonPressed;
        m_RerollButton.Pressed += OnRerollButtonPressed;
        m_BufferOverflowButton.Pressed += OnBufferOverflowButtonPressed;
        m_SkipButton.Pressed += OnSkipButtonPressed;


        // The handler is bound by its method name as a string, so renaming OnPatchSelectionChanged
        // breaks this connection.
        m_ShopCards.Connect(CardRow.SignalName.SelectionChanged, new Callable(this, "OnPatchSelectionChanged"));
    }


    /// <summary>
    /// Costs are read fresh on each call; the reroll price depends on how many rerolls the core
    /// loop has counted so far.
    /// </summary>
    private void UpdateButtonTexts()
    {
        m_CosmicRaysButton.Text = $"Cosmic Rays\n({Balancing.Instance.GambleEnergyCost} energy)";
        m_RerollButton.Text = $"Reroll ({Balancing.Instance.GetRerollEnergyCost(Main.Instance.CoreLoop.RerollCount)} energy)";
        m_BufferOverflowButton.Text = $"Buffer Overflow\n({Balancing.Instance.BufferOverflowEnergyCost} energy)";
    }

    public void Deactivate() {}

    public void EnableInputs()
    {
        m_ShopCards.Disabled = false;
        Deck.Disabled = false;
        // Buy follows the selection as in OnPatchSelectionChanged: enabled only for an affordable
        // one.
        int costSum = m_ShopCards.SelectedCardIndices.Sum(i => m_ShopCards.OrderedCards[i].ShopCost);
        // For cards costing 3 and 4 with 5 energy, the sum is 7, which is over 5, so Buy stays
        // disabled. An empty selection sums to 0 and also disables it.
        m_BuyButton.Disabled = (costSum == 0) || (costSum > Main.Instance.CoreLoop.Currency.Energy);
        // Cosmic Rays and Buffer Overflow depend on core loop flags, while Reroll and Skip are
        // enabled unconditionally.
        m_CosmicRaysButton.Disabled = !Main.Instance.CoreLoop.CanGamble;
        m_RerollButton.Disabled = false;
        m_BufferOverflowButton.Disabled = !Main.Instance.CoreLoop.CanBufferOverflow;
        m_SkipButton.Disabled = false;

        UpdateButtonTexts();
    }

    public void DisableInputs()
    {
        m_ShopCards.Disabled = true;
        Deck.Disabled = true;
        m_BuyButton.Disabled = true;
        m_CosmicRaysButton.Disabled = true;
        m_RerollButton.Disabled = true;
        m_BufferOverflowButton.Disabled = true;
        m_SkipButton.Disabled = true;
    }

    public void Activate()
    {
    }

    private void OnPatchSelectionChanged(CardControl[] selection)
    {
        // Sums the ShopCost of the selected controls' cards, using the same enabling rule as
        // EnableInputs.
        int costSum = selection.Sum(c => c.Card.ShopCost);

        m_BuyButton.Disabled = (costSum == 0) || (costSum > Main.Instance.CoreLoop.Currency.Energy);
        // The label shows the sum even when the button is disabled.
        m_BuyButton.Text = $"Buy ({costSum} energy)";
    }

    private void OnBuyButtonPressed()
    {
        var selection = m_ShopCards.SelectedCardIndices.ToArray();

        Main.Instance.Execute(new BuyCardsCommand(Main.Instance.CurrentRequest.RequestId, selection));
        
        // Resets the label and disables Buy until a later selection change or EnableInputs turns
        // it back on.
        m_BuyButton.Text = "Buy";
        m_BuyButton.Disabled = true;
    }

    private void OnCosmicRaysButtonPressed()
    {
        Main.Instance.Execute(new StartGamblingCommand(Main.Instance.CurrentRequest.RequestId));
    }

    private void OnRerollButtonPressed()
    {
        Main.Instance.Execute(new RerollCommand(Main.Instance.CurrentRequest.RequestId));
    }

    private void OnBufferOverflowButtonPressed()
    {
        Main.Instance.Execute(new StartBufferOverflowCommand(Main.Instance.CurrentRequest.RequestId));
    }

    private void OnSkipButtonPressed()
    {
        // Skip moves on by requesting a program preview.
        Main.Instance.Execute(new PreviewProgramCommand(Main.Instance.CurrentRequest.RequestId));
    }

    public void Configure(IReadOnlyList<Card> shop, IReadOnlyList<Card> patches, Tween tween)
    {
        m_ShopCards.Configure(shop, tween);
        // The deck row is shown sorted by CardRow.GetSortedCards, while the shop keeps the order
        // it was given.
        Deck.Configure(CardRow.GetSortedCards(patches), tween);
    }

    public bool HandleResult(Result result, Tween tween)
    {
        // Returns true for the three result types this screen applies and false for any other
        // result.
        switch (result)
        {
            case ShopResult shop:
                m_ShopCards.Configure(shop.Shop, tween);
                return true;
            case DeckResult deck:
                Deck.Configure(CardRow.GetSortedCards(deck.Deck), tween);
                return true;
            case ModifyCardResult mod:
                // A modification updates one deck card in place instead of rebuilding the row.
                Deck.ModifyCard(mod.Card, mod.Modifier, tween);
                return true;
            default:
                return false;
        }
    }

    public override void _Process(double delta)
    {
	}
}
