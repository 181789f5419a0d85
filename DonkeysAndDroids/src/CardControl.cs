/*
 * Shows one Card as a Godot control, with art, a rarity tint, a name label, a tooltip and modifier
 * icons, and handles hover, click-to-select and drag-and-drop between cards. The hover, selected,
 * dragging and drop-side flags all feed UpdateState, which works out a target pivot, scale and
 * modulate and starts a tween only for the targets that changed. Configure stores the card and row
 * and then calls Refresh, which rebuilds the visuals; every Set method skips nodes that _Ready has
 * not yet looked up, so Configure can run before the node enters the tree. In a drag, _GetDragData
 * hands this control out as the data, the target's _CanDropData records which half the cursor is
 * over, _DropData emits CardDroppedOn, and the drag-end notification clears the flags.
 */
using Godot;
using System;
using System.Collections.Generic;
using FenveTro.Game;
using FenveTro.Game.Cards;
using FenveTro.Game.Cards.Patches;
using FenveTro.Game.Modifiers;

public partial class CardControl : Control
{
    /// <summary>
    /// The child nodes are looked up by unique name in _Ready and stay null until then, which is
    /// why the Set methods check them before use.
    /// </summary>
    private TextureRect m_ArtTextureRect;
    private Panel m_Background;
    private Panel m_BorderPanel;
    private HBoxContainer m_ModifiersContainer;
    private Card m_Card;
    /// <summary>
    /// The last pivot, scale and modulate that UpdateState asked for. Comparing against these keeps
    /// repeated calls from restarting tweens that are already running.
    /// </summary>
    private Vector2 m_DesiredPivot;
    private Vector2 m_DesiredScale;
    private Color m_DesiredModulate;
    private bool m_PressedLeftDown;
    /// <summary>
    /// True from _GetDragData until the drag-end notification. While it is set, the hover handlers
    /// do nothing and the card collapses horizontally.
    /// </summary>
    private bool m_Dragging;
    private bool m_Selected;
    private bool m_Hover;
    /// <summary>
    /// Null means no drag is hovering this card. True means the cursor is over the left half, so
    /// the drop goes before this card; false means the right half.
    /// </summary>
    private bool? m_DropBefore;
    private Tween m_PivotTween;
    private Tween m_ScaleTween;
    private Tween m_ModulateTween;
    private CardRow m_CardRow;
    private Label m_Label;

    /// <summary>
    /// CanDrag controls both whether this card can be dragged and whether it accepts drops.
    /// </summary>
    [Export] public bool CanDrag { get; set; }
    [Export] public bool CanSelect { get; set; }
    [Export] public bool Disabled { get; set; }


    [Export]
    public bool Selected
    {
        get => m_Selected;
        set
        {
            // Setting the current value returns early, so the signal fires only on a real change.
            if (m_Selected == value) return;
            m_Selected = value;
            EmitSignal(SignalName.CardSelectionChanged, this, m_Selected);
            UpdateState();
            if (m_Selected && m_CardRow is not null)
            {
                // The tooltip and the row's SelectionContext are updated only when the card
                // becomes selected and has a row. Deselecting leaves both as they were.
                Tooltip.Instance.Describe(Card);
                CardRow.SelectionContext = m_CardRow;
            }
        }
    }

    public CardRow CardRow => m_CardRow;
    public Card Card => m_Card;
    /// <summary>
    /// Scales the card animation by game speed. For example, a GameSpeed of 2 gives 0.1 / 2 = 0.05
    /// seconds.
    /// </summary>
    public float TotalAnimationDuration => 0.1f / SettingsManager.Instance.GameSpeed;
    [Export] public PackedScene ModifierIconScene { get; set; }

    [Signal]
    public delegate void CardDroppedOnEventHandler(CardControl source, CardControl target, bool before);

    [Signal]
    public delegate void CardSelectionChangedEventHandler(CardControl card, bool selected);

    public override void _Ready()
    {
        m_ArtTextureRect = GetNode<TextureRect>("%ArtTextureRect");
        m_ModifiersContainer = GetNode<HBoxContainer>("%ModifiersContainer");
        m_BorderPanel = GetNode<Panel>("%Frame");
        m_Background = GetNode<Panel>("%Background");
        m_Label = GetNode<Label>("%Label");

        MouseEntered += OnMouseEntered;
        MouseExited += OnMouseExited;

        m_DesiredPivot = PivotOffset = Size / 2; // Center the pivot so scaling originates from the card center
        m_DesiredScale = new Vector2(1, 1);
        m_DesiredModulate = new Color(1, 1, 1, 1); // Reset modulation

        if (ModifierIconScene is null)
            GD.PushWarning($"{nameof(CardControl)} on node '{Name}' has no ModifierIconScene assigned. No modifier icons will be shown.");

        // When Configure has not run before _Ready, the card is a DetoxiumPrime with four
        // short-term modifiers, so the control still has something to show.
        if (m_Card == null)
        {
            m_Card = new DetoxiumPrime();
            m_Card.AddModifier(new UnreliableCardModifier(EModifierDuration.ShortTerm), []);
            m_Card.AddModifier(new EffectiveModifier(EModifierDuration.ShortTerm), []);
            m_Card.AddModifier(new RaceConditionModifier(EModifierDuration.ShortTerm), []);
            m_Card.AddModifier(new OptimizedModifier(EModifierDuration.ShortTerm), []);
        }

        Refresh();
    }

    private void OnMouseEntered()
    {
        if (m_Dragging) return;
        if (GetViewport().GuiIsDragging()) return; // disable selection while dragging
        // Cards that can neither be dragged nor selected get no hover effect.
        if (!CanDrag && !CanSelect) return;
        if (Disabled) return;

        m_Hover = true;
        ZIndex = 1; // Bring to front

        UpdateState();
    }

    private void OnMouseExited()
    {
        // Leaving the card cancels a pending click, so pressing inside, moving out and releasing
        // does not toggle selection. This is cleared before the dragging check, so it also happens
        // during a drag.
        m_PressedLeftDown = false;
        
        if (m_Dragging) return;
        if (!CanDrag && !CanSelect) return;
        if (Disabled) return;

        m_DropBefore = null;
        m_Hover = false;
        ZIndex = 0;

        UpdateState();
    }

    private void UpdateState()
    {
        // The tween helpers need the scene tree to create tweens, so nothing happens without one.
        if (GetTree() is null) return;

        var desiredPivot = Size / 2;
        var desiredScale = new Vector2(1, 1);
        var desiredModulate = new Color(1, 1, 1, 1); // Reset modulation

        if (m_Dragging)
        {
            // The card keeps its height but has zero width while it is being dragged, so only the
            // drag preview is visible.
            desiredScale.X = 0;
        }
        else
        {
            // Apply scale, modulate and pivot changes depending on card state

            if (Selected)
            {
                // A bottom-edge pivot keeps the bottom edge in place, so a selected card grows
                // upward.
                desiredPivot.Y = Size.Y;
                desiredScale = new Vector2(1.25f, 1.25f);
            }

            if (m_Hover)
            {
                desiredScale = new Vector2(1.25f, 1.25f);
                // Colour values above 1 brighten the card. Hover uses the same 1.25 scale as
                // selection; for example, a selected and hovered card ends up with pivot
                // (Size.X/2, Size.Y), scale 1.25 and brightened colour.
                desiredModulate = new (1.25f, 1.25f, 1.25f, 1);
            }

            // The drop hints replace only the pivot's X. A selected card keeps its bottom-edge Y
            // pivot, and the half alpha overrides only the alpha from hover.
            if (m_DropBefore is false)
            {
                // For a drop after this card, the right edge stays fixed and the card widens
                // toward the left.
                desiredPivot.X = Size.X;
                desiredScale = new Vector2(1.25f, 1.25f);
                desiredModulate.A = 0.5f;
            }
            else if (m_DropBefore is true)
            {
                // For a drop before this card, the left edge stays fixed and the card widens
                // toward the right.
                desiredPivot.X = 0;
                desiredScale = new Vector2(1.25f, 1.25f);
                desiredModulate.A = 0.5f;
            }
        }

        // Only tween if changed
        if (m_DesiredPivot != desiredPivot)
        {
            m_DesiredPivot = desiredPivot;
            TweenPivot();
        }

        if (m_DesiredScale != desiredScale)
        {
            m_DesiredScale = desiredScale;
            TweenScale();
        }

        if (m_DesiredModulate != desiredModulate)
        {
            m_DesiredModulate = desiredModulate;
            TweenModulate();
        }
    }

    public void Configure(Card card, CardRow cardRow)
    {
        // Configure assigns the row only here. Cards built by _Ready alone have no row, so
        // selecting them does not update the tooltip.
        m_Card = card;
        m_CardRow = cardRow;
        Refresh();
    }

    /// <summary>
    /// Refresh expects m_Card to be set, which _Ready and Configure ensure before they call it.
    /// </summary>
    public void Refresh()
    {
        RefreshRarity();
        RefreshArtTexture();
        SetDescription(m_Card.Name, m_Card.ToolTip);
        SetModifiers(m_Card.Modifiers);
    }

    private void RefreshArtTexture()
    {
        // Each card id must have an entry here. An unmapped id throws ArgumentOutOfRangeException
        // when the card is refreshed.
        var artTexturePath = m_Card.Id switch
        {
            ECard.Bitflip => "res://images/bitflip.png",
            ECard.ShortCircuit => "res://images/short-circuit.png",
            ECard.Slipstream => "res://images/slipstream.png",
            ECard.Latency => "res://images/latency.png",
            ECard.Rain => "res://images/rain.png",
            ECard.Drought => "res://images/drought.png",
            ECard.Pest => "res://images/pest.png",
            ECard.Gravity => "res://images/gravity.png",
            ECard.HeatWave => "res://images/heat-wave.png",
            ECard.SolarFlare => "res://images/solar-flare.png",
            ECard.LightningStorm => "res://images/lightning-storm.png",
            ECard.MeteorStorm => "res://images/meteor-storm.png",
            ECard.WindStorm => "res://images/wind-storm.png",
            ECard.Move => "res://images/move.png",
            ECard.TurnLeft => "res://images/turn-left.png",
            ECard.TurnRight => "res://images/turn-right.png",
            ECard.Interact => "res://images/interact.png",
            ECard.NoOp => "res://images/no-op.png",
            ECard.Potentiate => "res://images/potentiate.png",
            ECard.Optimize => "res://images/optimize.png",
            ECard.Streamline => "res://images/streamline.png",
            ECard.Persist => "res://images/persist.png",
            ECard.Remember => "res://images/remember.png",
            ECard.Reason => "res://images/reason.png",
            ECard.DetoxiumPrime => "res://images/detoxium-prime.png",
            ECard.FlyingDisk => "res://images/flying-disk.png",
            ECard.AluminumHat => "res://images/aluminum-hat.png",
            ECard.EMField => "res://images/em-field.png",
            ECard.AtomicClock => "res://images/atomic-clock.png",
            ECard.Jump => "res://images/jump.png",
            ECard.Repeat => "res://images/repeat.png",
            ECard.Rest => "res://images/rest.png",
            ECard.Stabilize => "res://images/stabilize.png",
            _ => throw new ArgumentOutOfRangeException()
        };

        SetArtTexture(GD.Load<Texture2D>(artTexturePath));
    }

    private void RefreshRarity()
    {
        // An unknown rarity throws. The blue value of 1.5 for Rare goes above 1, so it brightens
        // as well as tints.
        var rarityColor = m_Card.Rarity switch
        {
            ERarity.Common => new Color(1, 1, 1, 1),
            ERarity.Uncommon => new Color(0.3f, 1, 0.3f, 1),
            ERarity.Rare => new Color(0.4f, 0.6f, 1.5f, 1),
            ERarity.Magic => new Color(0.8f, 0.3f, 1, 1),
            ERarity.Legendary => new Color(1, 0.5f, 0.2f, 1),
            _ => throw new ArgumentOutOfRangeException()
        };

        SetRarity(rarityColor);
    }

    public void SetRarity(Color color)
    {
        if (m_BorderPanel is null || m_Background is null) return;
        // The same tint is applied to both the frame and the background.
        m_BorderPanel.Modulate = color;
        m_Background.Modulate = color;
    }

    public void SetArtTexture(Texture2D texture)
    {
        if (m_ArtTextureRect is null)
        {
            return;
        }

        m_ArtTextureRect.Texture = texture;
    }

    public void SetDescription(string displayName, string description)
    {
        // The label gets the name untrimmed, but the tooltip uses the trimmed versions.
        if (m_Label is not null)
            m_Label.Text = displayName;

        string safeName = string.IsNullOrEmpty(displayName) ? string.Empty : displayName.Trim();
        string safeDesc = string.IsNullOrEmpty(description) ? string.Empty : description.Trim();

        // With both parts, the tooltip is "name", a newline, then the description. With only a
        // name, it is the name. Otherwise it is the description, which may be empty.
        if (!string.IsNullOrEmpty(safeName) && !string.IsNullOrEmpty(safeDesc))
            TooltipText = safeName + "\n" + safeDesc;
        else if (!string.IsNullOrEmpty(safeName))
            TooltipText = safeName;
        else
            TooltipText = safeDesc;
    }

    public void SetModifiers(IReadOnlyList<Modifier> modifiers)
    {
        if (m_ModifiersContainer is null) return;

        foreach (var child in m_ModifiersContainer.GetChildren())
        {
            // QueueFree deletes the old icons at the end of the frame, so for the rest of this
            // frame they remain children alongside the new ones.
            child.QueueFree();
        }

        // Without a ModifierIconScene no icons are shown, as the warning in _Ready says.
        if (ModifierIconScene is null) return;

        foreach (var modifier in modifiers)
        {
            // Modifiers with any debuff source get no icon.
            if (modifier.DebuffSources.Count > 0) continue; 

            var icon = ModifierIconScene.Instantiate<ModifierIcon>();
            icon.Configure(modifier);
            m_ModifiersContainer.AddChild(icon);
        }
    }

    public void AnimateCard(Tween tween)
    {
        // Both steps are appended to the caller's tween, so they play in order after anything the
        // caller has already queued.
        tween.TweenCallback(Callable.From(() =>
            System.Diagnostics.Debug.WriteLine($"Animate card {Card.Id}")
        ));

        // Wobble the rotation with a decaying amplitude over the total duration, and scale from 1 to 1.25 and back to 1
        tween.TweenMethod(Callable.From((float t) =>
        {
            // Rotation: a few wobbles that fade out over the animation
            var wobbleCount = 3f;
            // The rotation is in radians: three full sine periods with a 0.5 amplitude that
            // shrinks linearly to zero. For example, at t = 1/12 it is 0.5 × 1 × 11/12 ≈ 0.46, and
            // at t = 0.5 it is 0 while the scale peaks at 1.25.
            float rotation = (0.5f * Mathf.Sin(t * Mathf.Pi * 2 * wobbleCount)) * (1f - t);

            // Scale: up and down
            float scaleFactor = 1f + Mathf.Sin(t * Mathf.Pi) * 0.25f;

            // These writes go straight to Rotation and Scale, skipping m_DesiredScale. At t = 1
            // they come out as rotation 0 and scale 1.
            Rotation = rotation;
            Scale = new Vector2(scaleFactor, scaleFactor);
        }), 0f, 1f, TotalAnimationDuration);
    }

    public override void _GuiInput(InputEvent @event)
    {
        if (Disabled) return;

        if (@event is InputEventMouseButton { ButtonIndex: MouseButton.Left } eventMouseButton)
        {
            if (eventMouseButton.Pressed)
            {
                m_PressedLeftDown = true;
            }
            else
            {
                // Selection toggles on release, and only if the press started on this card and the
                // cursor has not left since.
                if (m_PressedLeftDown)
                {
                    if (CanSelect) Selected = !Selected;
                }
            }
        }
    }

    public override Variant _GetDragData(Vector2 atPosition)
    {
        // Returning an empty Variant refuses the drag.
        if (!CanDrag || Disabled) return default;

        // Use a duplicate for preview and set up preview properties
        var dragPreview = (CardControl)Duplicate();
        // The duplicate is given the same card and row so the preview shows this card.
        dragPreview.Configure(m_Card, m_CardRow);
        SetDragPreview(dragPreview);

        m_Dragging = true;
        UpdateState();

        // Drop targets receive the source CardControl itself as the drag data.
        return this;
    }

    public override void _Notification(int what)
    {
        // Godot drag begin/end
        switch (what)
        {
            // Godot sends drag begin and end notifications to every node, so every card clears its
            // drop hint, not just the dragged one.
            case (int)NotificationDragBegin:
                m_DropBefore = null;
                UpdateState();
                break;
            
            case (int)NotificationDragEnd:
            {
                // All drag-related flags are reset, whether the drop succeeded or was cancelled.
                // OnMouseExited skipped the draw order while dragging, so it is restored here.
                m_Dragging = false;
                m_Hover = false;
                m_DropBefore = null;
                ZIndex = 0;

                UpdateState();
                break;
            }
        }
    }

    public override bool _CanDropData(Vector2 atPosition, Variant data)
    {
        if (!CanDrag || Disabled) return false;

        // Anything that is not another card is refused, and so is dropping a card onto itself.
        var control = data.AsGodotObject() as CardControl;
        if (control is null || control == this) return false;

        // Let the parent CardRow validate first

        var container = GetParentOrNull<CardRow>();
        if (container is not null)
        {
            // If the parent is a CardRow, its own check can veto the drop. With any other parent,
            // or none, this card decides alone.
            if (!container._CanDropData(atPosition, data)) return false;
        }

        // Indicate pivot based on which side it'll be dropped
        var sizeHalf = Size.X / 2;
        // For example, with a width of 100, x = 30 means "before" and x = 50 means "after".
        var before = atPosition.X < sizeHalf;
        // UpdateState runs only when the side changes, not on every mouse move.
        if (m_DropBefore != before)
        {
            GD.Print($"Can drop before={before} {m_Card.Id}");
            m_DropBefore = before;
            UpdateState();
        }

        return true;
    }

    private void TweenPivot()
    {
        // The previous tween is killed first so two tweens never drive the same property at once.
        m_PivotTween?.Kill();
        m_PivotTween = GetTree().CreateTween();
        // The 0.1 second length is fixed and does not follow game speed. The spring transition
        // overshoots and then settles.
        m_PivotTween.TweenProperty(this, "pivot_offset", m_DesiredPivot, 0.1)
            .SetTrans(Tween.TransitionType.Spring);
    }

    private void TweenScale()
    {
        m_ScaleTween?.Kill();
        m_ScaleTween = GetTree().CreateTween();
        m_ScaleTween.TweenProperty(this, "scale", m_DesiredScale, 0.1)
            .SetTrans(Tween.TransitionType.Spring);
    }

    private void TweenModulate()
    {
        m_ModulateTween?.Kill();
        m_ModulateTween = GetTree().CreateTween();
        m_ModulateTween.TweenProperty(this, "modulate", m_DesiredModulate, 0.1)
            .SetTrans(Tween.TransitionType.Spring);
    }

    public override void _DropData(Vector2 atPosition, Variant data)
    {
        // This uses the same half-width rule as _CanDropData. The listener for CardDroppedOn
        // receives the source, the target and the side, and does the actual move.
        if (!CanDrag) return;

        var other = data.AsGodotObject() as CardControl;
        if (other is not null)
        {
            var sizeHalf = Size.X / 2;
            var before = atPosition.X < sizeHalf; // Left dropped before right

            EmitSignal(SignalName.CardDroppedOn, other, this, before);
        }
    }
}
