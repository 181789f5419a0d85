/*
 * Keeps a row of card controls in step with a list of Card objects, lays them out in one centred
 * line or in wrapped rows, and lets the player move cards within or between rows by drag and drop.
 * Configure compares the incoming list with OrderedCards by CardId, shrinks and frees controls
 * whose cards left, creates controls for new cards, and then has LayoutCards move every control to
 * the slot that CalculateCardPositions stored in m_CardPositions, on a tween when one is given.
 * Drops read another row's private maps and lists, build new lists for both rows and hand them
 * back to Configure. The static SelectionContext records which row last had a card selected, so
 * that selecting in one row clears the selection in the previous one. RunCard and ModifyCard only
 * append steps to a caller's tween, so their effects happen when that tween plays them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Godot;
using FenveTro.Game;
using FenveTro.Game.Cards;
using FenveTro.Game.Modifiers;

public partial class CardRow : Control
{
    [Export]
    public PackedScene CardScene { get; set; }

    [Export]
    public Vector2 CardSize { get; set; } = new(96, 96);

    [Export]
    public float CardSpacing { get; set; } = 8f;

    [Export]
    public float AnimationDuration { get; set; } = 0.15f;

    /// <summary>
    /// Base duration divided by the game speed, read again on every use, so a speed change affects
    /// the next animation: 0.15 at GameSpeed 2 gives 0.075 seconds per step.
    /// </summary>
    public float TotalAnimationDuration => AnimationDuration / SettingsManager.Instance.GameSpeed;

    [Export]
    public bool CardsCanDrag { get; set; } = true;

    [Export]
    public bool CardsCanSelect { get; set; } = false;

    [Export]
    public bool SupportsMultiSelect  { get; set; } = false;

    [Export]
    public bool SupportsMultiDrag { get; set; } = false;

    [Export]
    public int BackgroundVariant
    {
        get => m_BackgroundVariant;
        // The background is only updated on a real change; before _Ready fills m_Backgrounds the
        // update does nothing, and _Ready applies the current value afterwards.
        set
        {
            if (m_BackgroundVariant == value)
            {
                return;
            }
            m_BackgroundVariant = value;
            UpdateBackgroundVisibility();
        }
    }

    /// <summary>
    /// Shared by every CardRow instance, so only one row at a time counts as the selection owner.
    /// </summary>
    private static CardRow s_SelectionContext;

    public static CardRow SelectionContext
    {
        get => s_SelectionContext;
        set
        {
            if (s_SelectionContext == value)
            {
                return;
            }

            // Handing the context to another row, or to null, deselects every card in the row that
            // held it before.
            if (s_SelectionContext != null)
            {
                foreach (var (_, control) in s_SelectionContext.m_CardToControl)
                {
                    control.Selected = false;
                }
            }

            s_SelectionContext = value;
        }
    }

    private int m_BackgroundVariant;

    [Export]
    public bool Disabled
    {
        get => m_Disabled;
        set
        {
            if (m_Disabled == value)
            {
                return;
            }

            m_Disabled = value;

            foreach (var (_, control) in m_CardToControl)
            {
                control.Disabled = m_Disabled;
            }
        }
    }

    /// <summary>
    /// Compared against OccupiedSpace, a sum of per-card space rather than a card count, and
    /// checked only when cards are dropped in from another row.
    /// </summary>
    [Export]
    public int MaxCards { get; set; } = int.MaxValue;

    [Export]
    public bool WrapCards { get; set; } = false;

    /// <summary>
    /// Each card reports how much space it takes, so one card may fill more or less than one unit
    /// of MaxCards.
    /// </summary>
    public int OccupiedSpace => OrderedCards.Sum(c => c.OccupiedSpace);


    [Signal]
    public delegate void OrderChangedEventHandler();

    [Signal]
    public delegate void SelectionChangedEventHandler(CardControl[] selection);

    /// <summary>
    /// A card that RunCard played keeps its index until it leaves OrderedCards, but has no control
    /// any more and so counts as not selected.
    /// </summary>
    public IEnumerable<int> SelectedCardIndices =>
        OrderedCards
            .Select((c, i) => (control: m_CardToControl.GetValueOrDefault(c.CardId), index: i))
            .Where(pair => pair.control is { Selected: true })
            .Select(pair => pair.index);

    /// <summary>
    /// Left-to-right order of the layout; Configure replaces its contents as a whole, and RunCard
    /// removes an entry only when its tween reaches that step.
    /// </summary>
    public List<Card> OrderedCards { get; } = new();

    private readonly List<Control> m_Backgrounds = new();
    /// <summary>
    /// Maps CardId to its on-screen control; entries go as soon as a card is removed or run, and
    /// other rows search it in reverse to find the card behind a dragged control.
    /// </summary>
    private readonly Dictionary<Guid, CardControl> m_CardToControl = new();
    /// <summary>
    /// Target top-left corner of each card in this row's local coordinates, rebuilt from scratch on
    /// every CalculateCardPositions call.
    /// </summary>
    private readonly Dictionary<Guid, Vector2> m_CardPositions = new();

    /// <summary>
    /// True from a tweened Configure until its final callback; while set, a relayout without a
    /// tween only refreshes targets so it does not snap controls mid-animation.
    /// </summary>
    private bool m_Layouting;
    private bool m_Disabled;

    /// <summary>
    /// Position and size at the last layout, so _Process relayouts only when the row has moved or
    /// been resized.
    /// </summary>
    private Vector2 m_LastPosition;
    private Vector2 m_LastSize;

    public override void _Ready()
    {
        // Backgrounds must be cached first, otherwise the visibility update finds an empty list
        // and shows nothing.
        CacheBackgroundPanels();
        UpdateBackgroundVisibility();
    }

    public override void _Process(double delta)
    {
        if (OrderedCards.Count == 0)
        {
            return;
        }

        // An empty row returns above before this check, so its last position is never recorded and
        // it relayouts as soon as it gets cards.
        if (GlobalPosition == m_LastPosition && Size == m_LastSize)
        {
            return;
        }

        LayoutCards(null);
        // Outside a Container the row re-anchors itself to the bottom edge at full width whenever
        // it relayouts.
        if (GetParent() is not Container)
        {
            SetAnchorsPreset(LayoutPreset.BottomWide);
        }
    }

    /// <summary>
    /// Needs CardScene. Removal shrinks and move tweens are added with parallel mode on; the
    /// callback that clears m_Layouting and any modifier celebrations are then appended with
    /// parallel mode off, after those steps.
    /// </summary>
    public void Configure(
        IReadOnlyList<Card> cards,
        Tween tween,
        bool celebrateModifiers = false,
        bool drag = false)
    {
        Debug.WriteLine($"Configure {cards.Count} cards, {(tween == null ? "without" : "with")} tween, celebrate={celebrateModifiers}, drag={drag}");

        if (CardScene == null)
        {
            GD.PushWarning("CardRow has no CardScene assigned. No cards will be shown.");
            return;
        }

        // SequenceEqual uses Card equality, so an unchanged list adds nothing to the tween and
        // leaves every control untouched.
        if (cards.SequenceEqual(OrderedCards))
        {
            return;
        }

        // Matching is by CardId, so a different Card object with the same CardId keeps its
        // existing control and is only reconfigured.
        var newSet = new HashSet<Guid>(cards.Select(c => c.CardId));

        var removed = OrderedCards.Where(c => !newSet.Contains(c.CardId)).ToList();

        tween?.SetParallel();

        foreach (var card in removed)
        {
            // A card without a control, such as one RunCard already took, has nothing left to
            // animate.
            if (!m_CardToControl.Remove(card.CardId, out var control))
            {
                continue;
            }
            AnimateRemoval(tween, control);
        }

        tween?.SetParallel(false);

        OrderedCards.Clear();
        OrderedCards.AddRange(cards);

        tween?.SetParallel();

        // Targets are computed before new controls exist, so a control added by a drag can be
        // placed straight onto its slot.
        CalculateCardPositions(cards);

        for (var i = 0; i < cards.Count; i++)
        {
            var card = cards[i];

            if (!m_CardToControl.TryGetValue(card.CardId, out var control))
            {
                Debug.WriteLine($"Add new card {card.Id}");
                control = CreateCardControl(card);
                m_CardToControl.Add(card.CardId, control);

                // A dragged card appears at its slot at once; any other new card starts at the top
                // centre of the row and then slides into place through LayoutCards.
                if (drag)
                {
                    control.Position = m_CardPositions[card.CardId];
                }
                else
                {
                    var centre = Size / 2;
                    control.Position = new Vector2(centre.X, 0);
                }
                AddChild(control);
                continue;
            }

            // Existing cards stay where they are; the following LayoutCards moves them to their
            // new slot, on the tween when there is one.
            control.Configure(card, this);
        }

        tween?.SetParallel(false);
        tween?.SetParallel();

        // Set only when there is a tween to clear it again through the callback added below.
        m_Layouting = tween != null;
        LayoutCards(tween);

        tween?.SetParallel(false);

        tween?.TweenCallback(Callable.From(() => m_Layouting = false));

        // Each modifier on each card calls ModifyCard, which appends its steps one after another,
        // so the celebrations play in card order and then modifier order.
        if (celebrateModifiers && tween != null)
        {
            foreach (var card in cards)
            {
                foreach (var modifier in card.Modifiers)
                {
                    ModifyCard(card, modifier.Id, tween);
                }
            }
        }
    }

    /// <summary>
    /// Fills m_CardPositions for the given cards using the row's current Size, falling back to one
    /// card width or height while the row has no size yet.
    /// </summary>
    private void CalculateCardPositions(IReadOnlyList<Card> cards)
    {
        m_CardPositions.Clear();

        var count = cards.Count;
        if (count == 0)
        {
            return;
        }

        var cardW = CardSize.X;
        var cardH = CardSize.Y;

        var availW = Size.X > 0 ? Size.X : CardSize.X;
        var availH = Size.Y > 0 ? Size.Y : CardSize.Y;

        // Reached only when the card width itself is zero or negative; the width then falls back
        // to what the whole row needs.
        if (availW <= 0f)
        {
            availW = count * cardW + (count - 1) * CardSpacing;
        }
        if (availH <= 0f)
        {
            availH = cardH;
        }

        if (WrapCards)
        {
            var rows = 0;
            var xCheck = 0f;

            for (var i = 0; i < count; i++)
            {
                if (rows == 0)
                {
                    rows = 1;
                }

                if (xCheck > 0f && xCheck + cardW > availW)
                {
                    rows++;
                    xCheck = 0f;
                }

                xCheck += cardW + CardSpacing;
            }

            var spacingY = CardSpacing;
            var originX = 0f;
            var originY = 0f;

            var x = originX;
            var y = originY;
            var rowIndex = 0;

            for (var i = 0; i < count; i++)
            {
                // A new row starts only once the current row holds a card, so a card wider than
                // the row still gets placed. With availW 320, width 96 and spacing 8, x runs 0,
                // 104, 208, and the fourth card (x 312) wraps to y 104.
                if (x > 0f && x + cardW > availW)
                {
                    rowIndex++;
                    x = 0f;
                    y = originY + rowIndex * (cardH + spacingY);
                }

                var card = cards[i];
                m_CardPositions[card.CardId] = new Vector2(x, y);

                x += cardW + CardSpacing;
            }

            // Wrapped rows are left-aligned and ignore the height; the minimum height grows to the
            // last row's bottom so a parent container makes room for it.
            CustomMinimumSize = new Vector2(0, y + CardSize.Y);
        }
        else
        {
            var spacingX = CardSpacing;
            if (count > 1)
            {
                var totalWidthWithSpacing = count * cardW + (count - 1) * CardSpacing;
                if (totalWidthWithSpacing > availW)
                {
                    // Spacing shrinks, even below zero, so that the cards fit: four 96-wide cards
                    // in 300 give (300 - 384) / 3 = -28, an overlap of 28.
                    spacingX = (availW - count * cardW) / (count - 1);
                }
            }

            var totalW = count * cardW + (count - 1) * spacingX;
            // Centres the line of cards; with the negative spacing above the total width equals
            // availW, so originX becomes 0.
            var originX = (availW - totalW) * 0.5f;
            var originY = (availH - cardH) * 0.5f;

            for (var i = 0; i < count; i++)
            {
                var card = cards[i];
                var x = originX + i * (cardW + spacingX);
                var y = originY;
                m_CardPositions[card.CardId] = new Vector2(x, y);
            }
        }
    }

    /// <summary>
    /// Does nothing when the card has no control in this row. Dropping the control from the map at
    /// once hides the card from selection and drop lookups while the tween still plays its
    /// animation.
    /// </summary>
    public void RunCard(Card card, Tween tween)
    {
        if (!m_CardToControl.Remove(card.CardId, out var control))
        {
            return;
        }

        // The sound plays when the tween reaches this step, not when RunCard is called.
        tween.TweenCallback(Callable.From(()=>Main.Instance.Music.Play(MusicManager.ESound.Card)));

        control.AnimateCard(tween);
        AnimateRemoval(tween, control);

        tween.SetParallel();

        // The card leaves OrderedCards only when this callback runs, so the positions LayoutCards
        // computes right after still count its slot; each move step reads m_CardPositions again on
        // every frame.
        tween.TweenCallback(Callable.From(() => OrderedCards.Remove(card)));
        LayoutCards(tween);

        tween.SetParallel(false);
    }

    public void ModifyCard(Card card, EModifierId modifier, Tween tween)
    {
        // Without a control only a debug message is queued, keeping the tween's order of steps
        // intact.
        if (!m_CardToControl.TryGetValue(card.CardId, out var control))
        {
            tween.TweenCallback(Callable.From(()=>Debug.WriteLine($"Failed to modify {card.Id}")));
            return;
        }

        // Celebrates only when the card has that modifier with no debuff sources; otherwise the
        // control is still refreshed and animated, but silently and without a pause.
        var hasModifier = card.Modifiers.Any(m => m.Id == modifier && m.DebuffSources.Count == 0);
        // Reconfiguring inside the callback shows the card's new look at the moment the tween
        // reaches it, not when ModifyCard is called.
        tween.TweenCallback(Callable.From(()=>
        {
            Debug.WriteLine($"Modify {card.Id}");
            control.Configure(card, this);
            if (hasModifier)
                Main.Instance.Music.Play(modifier);
        }));
        control.AnimateCard(tween);
        // Holds the sequence for three step durations, for example 0.45 seconds at speed 1 with
        // the default 0.15.
        if (hasModifier) tween.TweenInterval(3 * TotalAnimationDuration);
    }

    private CardControl CreateCardControl(Card card)
    {
        var control = CardScene.Instantiate<CardControl>();
        control.Name = $"Card_{card.Id}";

        // Top-left anchoring lets Position alone place the control; the centred pivot makes the
        // removal shrink collapse towards the card's middle.
        control.SetAnchorsPreset(LayoutPreset.TopLeft);
        control.Size = CardSize;
        control.PivotOffset = CardSize / 2;

        control.CanDrag = CardsCanDrag;
        control.CanSelect = CardsCanSelect;

        control.Configure(card, this);

        // Connected by method name, so the handlers must keep these names and signatures to match
        // the signal arguments.
        control.Connect(CardControl.SignalName.CardDroppedOn, new Callable(this, nameof(OnCardDroppedOn)));
        control.Connect(CardControl.SignalName.CardSelectionChanged, new Callable(this, nameof(OnCardSelectionChanged)));

        return control;
    }

    private void OnCardSelectionChanged(CardControl card, bool selected)
    {
        // Selecting in this row makes it the owner, which deselects the previous row's cards.
        if (selected)
        {
            SelectionContext = this;
        }

        // Single-select rows deselect every other card as soon as one is selected.
        if (selected && !SupportsMultiSelect)
        {
            foreach (var (_, control) in m_CardToControl)
            {
                if (control != card && control.Selected)
                {
                    control.Selected = false;
                }
            }
        }

        // The array comes from dictionary order, not from OrderedCards order.
        EmitSignal(SignalName.SelectionChanged, new Variant[]
        {
            m_CardToControl.Values.Where(c => c.Selected).ToArray()
        });
    }

    /// <summary>
    /// Handles one card control being dropped on another, which may belong to a different row;
    /// before chooses the slot on the target card's left or right side.
    /// </summary>
    private void OnCardDroppedOn(CardControl source, CardControl target, bool before)
    {
        if (source == target)
        {
            return;
        }

        var sourceRow = source.CardRow;
        var targetRow = target.CardRow;

        // The reverse lookup yields Guid.Empty when a control is no longer mapped, such as one
        // already run or removed.
        var fromCardId = sourceRow.m_CardToControl.FirstOrDefault(kv => kv.Value == source).Key;
        var toCardId = targetRow.m_CardToControl.FirstOrDefault(kv => kv.Value == target).Key;

        if (fromCardId == Guid.Empty || toCardId == Guid.Empty)
        {
            return;
        }

        var fromCard = sourceRow.OrderedCards.Single(c => c.CardId == fromCardId);
        var toCard = OrderedCards.Single(c => c.CardId == toCardId);

        var draggedCards = GetDraggedCards(sourceRow, fromCard);

        // Dropping a group onto one of its own members would leave no place to insert, so it is
        // ignored.
        if (draggedCards.Contains(toCard))
        {
            return;
        }

        var targetList = targetRow.OrderedCards;
        var targetIndex = targetList.IndexOf(toCard);

        if (targetIndex == -1)
        {
            return;
        }

        var insertIndex = before ? targetIndex : targetIndex + 1;

        MoveCards(sourceRow, targetRow, draggedCards, insertIndex);
    }

    /// <summary>
    /// Applies the same checks as _DropData, so the drag cursor shows exactly the drops that
    /// _DropData will carry out.
    /// </summary>
    public override bool _CanDropData(Vector2 atPosition, Variant data)
    {
        if (Disabled || !CardsCanDrag)
        {
            return false;
        }

        if (data.Obj is not CardControl sourceControl)
        {
            return false;
        }

        var sourceRow = sourceControl.CardRow;
        var fromCardId = sourceRow.m_CardToControl.FirstOrDefault(kv => kv.Value == sourceControl).Key;

        if (fromCardId == Guid.Empty)
        {
            return false;
        }
        var fromCard = sourceRow.OrderedCards.Single(c => c.CardId == fromCardId);
        var draggedCards = GetDraggedCards(sourceRow, fromCard);

        if (draggedCards.Count == 0)
        {
            return false;
        }

        if (sourceRow != this && OccupiedSpace + draggedCards.Sum(c => c.OccupiedSpace) > MaxCards)
        {
            return false;
        }

        return true;
    }

    public override void _DropData(Vector2 atPosition, Variant data)
    {
        if (Disabled || !CardsCanDrag)
        {
            return;
        }

        if (data.Obj is not CardControl sourceControl)
        {
            return;
        }

        var sourceRow = sourceControl.CardRow;
        var fromCardId = sourceRow?.m_CardToControl.FirstOrDefault(kv => kv.Value == sourceControl).Key;

        if (fromCardId == Guid.Empty)
        {
            return;
        }

        var fromCard = sourceRow.OrderedCards.Single(c => c.CardId == fromCardId);
        var draggedCards = GetDraggedCards(sourceRow, fromCard);

        if (draggedCards.Count == 0)
        {
            return;
        }

        // As in _CanDropData, MaxCards applies only to cards that come from another row.
        if (sourceRow != this && OccupiedSpace + draggedCards.Sum(c => c.OccupiedSpace) > MaxCards)
        {
            return;
        }

        // The insert position comes from the x coordinate alone, compared with the controls'
        // current positions.
        var insertIndex = GetDropIndex(atPosition);

        MoveCards(sourceRow, this, draggedCards, insertIndex);
    }

    /// <summary>
    /// Returns the selected cards of the source row, in row order, only when that row supports
    /// multi-drag, more than one card is selected and the grabbed card is among them; otherwise
    /// only the grabbed card. Selected indices 3 and 1 while dragging card 3 give cards 1 and 3.
    /// </summary>
    private List<Card> GetDraggedCards(CardRow sourceRow, Card fromCard)
    {
        if (fromCard == null)
        {
            return new List<Card>();
        }

        if (!sourceRow.SupportsMultiDrag)
        { 
            return new List<Card>(1) { fromCard };
        }

        var selected = sourceRow.SelectedCardIndices
            .Select(i => sourceRow.OrderedCards[i])
            .ToList();

        if (selected.Count > 1 && selected.Contains(fromCard))
        {
            var originalOrder = sourceRow.OrderedCards;
            return selected
                .OrderBy(c => originalOrder.IndexOf(c))
                .ToList();
        }

        return new List<Card>(1) { fromCard };
    }

    /// <summary>
    /// Builds new lists and hands them to Configure on a fresh scene-tree tween with drag on, so
    /// cards change rows or slots without sliding in from the top.
    /// </summary>
    private void MoveCards(CardRow sourceRow, CardRow targetRow, List<Card> draggedCards, int rawInsertIndex)
    {
        if (draggedCards == null || draggedCards.Count == 0)
        {
            return;
        }

        var draggedSet = new HashSet<Card>(draggedCards);

        if (sourceRow == targetRow)
        {
            var list = sourceRow.OrderedCards.ToList();
            if (list.Count == 0)
            {
                return;
            }

            // The raw index refers to the list before the dragged cards are taken out, so it is
            // shifted left by how many of them sat before it: in A B C D, dragging A and B to
            // index 3 gives 3 - 2 = 1, so C A B D.
            var clampedInsert = Mathf.Clamp(rawInsertIndex, 0, list.Count);

            var removedBefore = 0;
            foreach (var c in draggedCards)
            {
                var originalIndex = list.IndexOf(c);
                if (originalIndex >= 0 && originalIndex < clampedInsert)
                {
                    removedBefore++;
                }
            }

            var insertIndex = clampedInsert - removedBefore;

            var working = list.Where(c => !draggedSet.Contains(c)).ToList();
            insertIndex = Mathf.Clamp(insertIndex, 0, working.Count);
            working.InsertRange(insertIndex, draggedCards);

            var tween = GetTree().CreateTween();
            
            sourceRow.Configure(working, tween, drag: true);
            sourceRow.EmitSignal(SignalName.OrderChanged);
        }
        else
        {
            var sourceList = sourceRow.OrderedCards.ToList();
            var targetList = targetRow.OrderedCards.ToList();

            foreach (var c in draggedCards)
            {
                // Removing from the target list too keeps a card from appearing twice if it was
                // already there.
                sourceList.Remove(c);
                targetList.Remove(c);
            }

            var clampedInsert = Mathf.Clamp(rawInsertIndex, 0, targetList.Count);
            targetList.InsertRange(clampedInsert, draggedCards);

            var tween = GetTree().CreateTween();

            sourceRow.Configure(sourceList, tween, drag: true);
            targetRow.Configure(targetList, tween, drag: true);

            // Only the target row reports a change of order here; the source row emits no signal.
            targetRow.EmitSignal(SignalName.OrderChanged);
        }
    }

    /// <summary>
    /// With cards at x 0, 104 and 208, a drop at x 150 returns 2; left of the first card gives 0,
    /// right of the last card's right edge gives the count.
    /// </summary>
    private int GetDropIndex(Vector2 localPosition)
    {
        var count = OrderedCards.Count;
        if (count == 0)
        {
            return 0;
        }

        // Cards without a control are skipped, so the index counts controls only.
        var cards = OrderedCards.Select(card => m_CardToControl.GetValueOrDefault(card.CardId))
            .Where(control => control != null).ToList();

        if (cards.Count == 0)
        {
            return 0;
        }

        var x = localPosition.X;

        if (x <= cards[0].Position.X)
        {
            return 0;
        }

        var last = cards[^1];
        if (x >= last.Position.X + CardSize.X)
        {
            return cards.Count;
        }

        for (var i = 0; i < cards.Count; i++)
        {
            var card = cards[i];
            if (x < card.Position.X)
            {
                return i;
            }
        }

        return cards.Count;
    }

    private void LayoutCards(Tween tween)
    {
        Debug.WriteLine("Layout " + (tween == null ? "without" : "with") + " tween");

        var count = OrderedCards.Count;

        if (count == 0)
        {
            return;
        }

        // Recorded before the early return below, so _Process stops relayouting even while a
        // tweened layout is still running.
        m_LastPosition = GlobalPosition;
        m_LastSize = Size;

        CalculateCardPositions(OrderedCards);

        // Targets are refreshed above, and a running move reads m_CardPositions every frame, so it
        // still ends at the new slot without being restarted.
        if (tween == null && m_Layouting)
        {
            return;
        }

        foreach (var card in OrderedCards)
        {
            if (!m_CardToControl.TryGetValue(card.CardId, out var control))
            {
                continue;
            }

            AnimateMove(tween, card, control);
        }
    }

    private void AnimateMove(Tween tween, Card card, CardControl control)
    {
        Debug.WriteLine($"Animate move {card.Id}");
        if (!m_CardPositions.TryGetValue(card.CardId, out var targetPos))
        {
            return;
        }

        if (control.Position == targetPos)
        {
            return;
        }

        if (tween != null)
        {
            // The start point is taken when the tween is built, not when its step begins, while
            // the target is looked up again on every frame.
            var source = control.Position;
            tween.TweenMethod(
                Callable.From<float>(t =>
                {
                    if (!m_CardPositions.TryGetValue(card.CardId, out targetPos))
                    {
                        return;
                    }

                    control.Position = new Vector2(
                        Mathf.Lerp(source.X, targetPos.X, t),
                        Mathf.Lerp(source.Y, targetPos.Y, t)
                    );
                }),
                0.0f,
                1.0f,
                TotalAnimationDuration
            );
        }
        else
        {
            // Without a tween the control jumps straight to its slot.
            control.Position = targetPos;
        }
    }

    /// <summary>
    /// Shrinks a card that leaves the row to nothing, then frees it. Without a tween it is freed at
    /// once.
    /// </summary>
    private void AnimateRemoval(Tween tween, CardControl control)
    {
        if (tween == null)
        {
            control.QueueFree();
            return;
        }

        tween.TweenMethod(
            Callable.From<float>(t =>
            {
                control.Scale = new Vector2(1 - t, 1 - t);
                // The last step lands exactly on 1, so the card is freed once it has vanished.
                if (t >= 1.0f)
                {
                    control.QueueFree();
                }
            }),
            0.0f,
            1.0f,
            TotalAnimationDuration
        );
    }

    private void CacheBackgroundPanels()
    {
        m_Backgrounds.Clear();
        var children = GetChildren();
        foreach (var child in children)
        {
            // Only direct children whose names start with Background count, and only at _Ready
            // time.
            if (child is not Control control || !control.Name.ToString().StartsWith("Background"))
            {
                continue;
            }

            control.ZIndex = 0;
            // Backgrounds ignore the mouse so clicks and drags reach the cards and the row itself.
            control.MouseFilter = MouseFilterEnum.Ignore;
            m_Backgrounds.Add(control);
        }
    }

    private void UpdateBackgroundVisibility()
    {
        if (m_Backgrounds.Count == 0)
        {
            return;
        }

        // Out-of-range variants are clamped: a variant of 5 with three backgrounds shows the
        // third, and a negative one shows the first.
        var index = Mathf.Clamp(BackgroundVariant, 0, m_Backgrounds.Count - 1);
        for (var i = 0; i < m_Backgrounds.Count; i++)
        {
            m_Backgrounds[i].Visible = i == index;
        }
    }

    public void ClearSelection()
    {
        // Clears only this row and leaves SelectionContext unchanged.
        foreach (var (_, control) in m_CardToControl)
        {
            control.Selected = false;
        }
    }

    /// <summary>
    /// Returns a new list ordered by rarity, then Id, then modifier count, then CardId, so two
    /// distinct cards tie only when they share all four.
    /// </summary>
    public static List<Card> GetSortedCards(IEnumerable<Card> cards)
    {
        return cards
            .Order(Comparer<Card>.Create((a, b) =>
            {
                var result = a.Rarity.CompareTo(b.Rarity);
                if (result == 0)
                {
                    result = a.Id.CompareTo(b.Id);
                }
                if (result == 0)
                {
                    result = a.Modifiers.Count.CompareTo(b.Modifiers.Count);
                }
                if (result == 0)
                {
                    result = a.CardId.CompareTo(b.CardId);
                }
                return result;
            }))
            .ToList();
    }
}
