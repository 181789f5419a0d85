/*
 * Builds BBCode text that describes a board cell or a card, and shows it in the child
 * RichTextLabel; each frame it also scrolls that label from gamepad input. Each public Describe
 * call runs Begin, then one or more Append helpers, then Commit. Begin clears the shared
 * StringBuilder, the helpers write colored, bold and indented sections into it, and Commit copies
 * the text to the label and scrolls back to the top. Describing a cell also starts music, chosen
 * from the cell's point of interest if it has one, otherwise from its surface type.
 */
using System;
using System.Text;
using Godot;
using FenveTro.Game;
using FenveTro.Game.Board;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;
using FenveTro.Game.Robots;

public partial class Tooltip : Control
{
    /// <summary>
    /// Scroll distance per second at full stick deflection: with strength 1.0 and a 0.016 s frame,
    /// the bar moves by 800 * 0.016 = 12.8.
    /// </summary>
    [Export] public float GamepadScrollSpeed = 800f;

    /// <summary>
    /// Hex colors inserted into BBCode color tags by WrapColor.
    /// </summary>
    private const string ColorTitle = "#ffd65c";
    private const string ColorSubtitle = "#aaaaaa";
    private const string ColorHeader = "#a5d6ff";
    private const string ColorLabel = "#cccccc";
    private const string ColorText = "#ffffff";
    private const string ColorGood = "#a5d6a7";
    private const string ColorBad = "#ef9a9a";
    private const string ColorMuted = "#9e9e9e";
    private const string ColorModifier = "#ffcc80";

    /// <summary>
    /// Shared buffer rebuilt from scratch on every Describe call, so the Append helpers only make
    /// sense between Begin and Commit.
    /// </summary>
    private readonly StringBuilder m_Builder = new();

    public static Tooltip Instance { get; private set; }

    /// <summary>
    /// Stays null until _Ready runs, which is why the scroll and commit paths check for null first.
    /// </summary>
    private RichTextLabel m_Label = null!;

    public override void _Ready()
    {
        // The static accessor points at whichever Tooltip ran _Ready last.
        Instance = this;
        m_Label = GetNode<RichTextLabel>("RichText");
        m_Label.BbcodeEnabled = true;
        m_Label.AutowrapMode = TextServer.AutowrapMode.Word;
        m_Label.ScrollActive = true;
    }

    public override void _Process(double delta)
    {
        UpdateGamepadScroll((float)delta);
    }

    private void UpdateGamepadScroll(float delta)
    {
        if (m_Label is null || !Visible) return;
        // Down minus up, so pressing both cancels out and a positive value scrolls down.
        var stickInput = Input.GetActionStrength("tooltip_scroll_down") - Input.GetActionStrength("tooltip_scroll_up");
        // Dead zone that ignores small stick drift below 0.1.
        if (Mathf.Abs(stickInput) < 0.1f) return;
        var vScroll = m_Label.GetVScrollBar();
        if (vScroll is null) return;
        var step = stickInput * GamepadScrollSpeed * delta;
        vScroll.Value += step;
    }

    public void Describe(Cell cell)
    {
        Begin();
        AppendCell(cell);
        Commit();
    }

    public void Describe(Card card)
    {
        Begin();
        AppendCard(card);
        Commit();
    }

    private void Begin()
    {
        m_Builder.Clear();
    }

    private void Commit()
    {
        if (m_Label is null) return;

        m_Label.Text = m_Builder.ToString();
        // Resets the scroll so new content never opens at the offset left by the previous tooltip.
        m_Label.ScrollToLine(0);
    }


    /// <summary>
    /// Text may already contain tags, so colors can nest, and the inner color wins for its span.
    /// </summary>
    private static string WrapColor(string text, string colorHex)
    {
        return $"[color={colorHex}]{text}[/color]";
    }

    /// <summary>
    /// The subtitle sits on the same line after a space unless it starts with its own newline, as
    /// card subtitles do.
    /// </summary>
    private void AppendTitle(string title, string? subtitle = null)
    {
        m_Builder
            .Append(WrapColor($"[b]{title}[/b]", ColorTitle));

        if (!string.IsNullOrEmpty(subtitle))
        {
            m_Builder.Append(' ');
            m_Builder.Append(WrapColor(subtitle, ColorSubtitle));
        }

        m_Builder.Append('\n');
    }

    /// <summary>
    /// The leading newline leaves a blank gap above every section header.
    /// </summary>
    private void AppendSectionHeader(string title)
    {
        m_Builder.Append('\n');
        m_Builder
            .Append(WrapColor($"[b]{title}[/b]", ColorHeader))
            .Append('\n');
    }

    /// <summary>
    /// The value can carry its own color tag, as the Surface line does, which overrides the default
    /// white.
    /// </summary>
    private void AppendKeyValue(string key, string value)
    {
        m_Builder
            .Append(WrapColor(key + ": ", ColorLabel))
            .Append(WrapColor(value, ColorText))
            .Append('\n');
    }

    private void AppendBlankLine()
    {
        m_Builder.Append('\n');
    }

    private void AppendCell(Cell cell)
    {
        var title = cell.Hex.ToString();
        AppendTitle("Cell", title);
        var color = GetCellColor(cell.Type);
        AppendKeyValue("Surface", WrapColor(cell.Type.ToString(), color));
        m_Builder.Append(WrapColor(GetCellDescription(cell.Type), ColorText));
        m_Builder.Append('\n');

        if (cell.Poi is not null)
        {
            // A point of interest takes precedence over the surface type for choosing the music.
            Main.Instance.Music.Play(cell.Poi);
            AppendPoi(cell.Poi);
        }
        else
        {
            Main.Instance.Music.Play(cell.Type);
        }

        AppendModifiers("Cell", cell);
    }

    /// <summary>
    /// Reads the numbers from Balancing.Instance on every call, so the text tracks current
    /// balancing values. An unknown cell type throws, whereas GetCellColor falls back to white.
    /// </summary>
    public static string GetCellDescription(ECellType cellType)
    {
        return cellType switch
        {
            ECellType.Grass => "Plain and simple terrain, suitable for most tasks.",
            ECellType.Dry =>
                $"Resting replenishes {WrapColor($"{Balancing.Instance.DryRestEnergyMalus} less energy", ColorBad)} and interacting costs {WrapColor($"{Balancing.Instance.DryInteractEnergyMalus} more energy", ColorBad)}.",
            ECellType.Fertile =>
                $"Replenish {WrapColor($"{Balancing.Instance.FertileRestEnergyReplenish} more energy", ColorGood)} while resting here.",
            ECellType.Mud => $"Movement is very difficult and costs {WrapColor($"{Balancing.Instance.MudMoveEnergyCost} more energy", ColorBad)}.",
            ECellType.Blocked => "Can't walk here, try jumping or flying.",
            ECellType.Rocky => "When entering, programs have a high risk of race conditions.",
            _ => throw new ArgumentOutOfRangeException(nameof(cellType), cellType, null)
        };
    }

    private string GetCellColor(ECellType type)
    {
        return type switch
        {
            ECellType.Grass => "#9ccc65",
            ECellType.Dry => ColorModifier,
            ECellType.Fertile => ColorGood,
            ECellType.Mud => "#8d6e63",
            ECellType.Blocked => "#b0bec5",
            ECellType.Rocky => "#b39ddb",
            _ => ColorText
        };
    }

    private void AppendPoi(Poi poi)
    {
        switch (poi)
        {
            case Avatar:
                // An avatar shows the core loop's robot rather than a block built from the avatar,
                // so the avatar's own tooltip text is not shown.
                AppendRobot(Main.Instance.CoreLoop.Robot);
                break;

            case Shed shed:
                var body = $"Requested {shed.Requested}\nReceived {shed.Received}\nRemaining {shed.Remaining}";
                AppendPoiBlock("Shed", body, poi);
                break;

            case Crate crate:
                AppendPoiBlock("Crate", $"Contains {crate.Amount} goods", poi);
                break;

            case Tower tower:
                // An active tower is shown in the bad color and a disabled one in the good color.
                AppendPoiBlock("Tower", tower.Active ? WrapColor("Active", ColorBad) : WrapColor("Disabled", ColorGood), poi);
                break;

            case Donkey donkey:
                AppendPoiBlock("Donkey", string.Empty, poi);
                break;

            default:
                // Unmatched point types use their runtime class name as the header and show only
                // their tooltip, if any.
                AppendPoiBlock(poi.GetType().Name, string.Empty, poi);
                break;
        }
    }


    /// <summary>
    /// Shared by every non-avatar point of interest. A blank body is skipped, and related modifiers
    /// are listed only when the point also has tooltip text.
    /// </summary>
    private void AppendPoiBlock(string title, string body, Poi poi)
    {
        AppendSectionHeader(title);
        m_Builder.Append("[indent]\n");

        if (!string.IsNullOrWhiteSpace(body))
        {
            m_Builder.Append(WrapColor(body, ColorText));
            m_Builder.Append("\n\n");
        }

        if (!string.IsNullOrWhiteSpace(poi.Tooltip))
        {
            m_Builder.Append(WrapColor(poi.Tooltip, ColorText));
            m_Builder.Append('\n');

            var modifiers = poi.TooltipModifiers;
            if (modifiers.Length > 0)
            {
                AppendSectionHeader("Related:");
                foreach (var modifier in modifiers)
                    AppendModifier(modifier);
            }
        }

        m_Builder.Append("[/indent]\n");
    }

    private void AppendRobot(Robot robot)
    {
        // The header reads the robot type from the core loop instead of from the parameter; the
        // only call passes that same robot.
        AppendSectionHeader(Main.Instance.CoreLoop.Robot.Type.ToString());
        m_Builder.Append("[indent]\n");
        AppendKeyValue("Programs", robot.ProgramCount.ToString());
        AppendCurrency(robot.Currency);
        AppendModifiers("Robot", robot);
        m_Builder.Append("[/indent]\n");
    }

    private void AppendCurrency(FenveTro.Game.GameState.Currency currency)
    {
        AppendKeyValue("Remaining energy", currency.Energy.ToString());
        // Shown as carried over capacity, for example 3/5.
        AppendKeyValue("Good carried", $"{currency.Carry}/{currency.MaxCarry}");
        AppendKeyValue("Completed deliveries", currency.Delivery.ToString());
        AppendKeyValue("Tape length", currency.TapeLength.ToString());
        AppendKeyValue("Hand size", currency.HandSize.ToString());
    }

    private void AppendCard(Card card)
    {
        var cardRarityColor = GetRarityColor(card.Rarity);
        var cardRarityText = WrapColor(card.Rarity.ToString(), cardRarityColor);
        // The leading newline moves the rarity and card type onto the line below the bold name.
        var subtitle = $"\n{cardRarityText} {card.CardType}";

        AppendTitle(card.Name, subtitle);

        AppendSectionHeader("Costs");
        m_Builder.Append("[indent]\n");
        AppendKeyValue("Shop", card.ShopCost.ToString());
        AppendKeyValue("Play", card.PlayCost.ToString());
        m_Builder.Append("[/indent]\n");

        if (!string.IsNullOrWhiteSpace(card.ToolTip))
        {
            AppendSectionHeader("Effect");
            m_Builder.Append("[indent]\n");
            m_Builder.Append(WrapColor(card.ToolTip, ColorText));
            m_Builder.Append('\n');

            // Related modifiers appear inside the Effect section, so a card with no effect text
            // never lists them.
            var modifiers = card.TooltipModifiers;
            if (modifiers.Length > 0)
            {
                AppendSectionHeader("Related:");
                foreach (var modifier in modifiers)
                    AppendModifier(modifier);
            }

            m_Builder.Append("[/indent]\n");
        }

        // The card's own attached modifiers come after its costs and effect.
        AppendModifiers("Card", card);
    }

    private string GetRarityColor(ERarity rarity)
    {
        return rarity switch
        {
            ERarity.Common => "#FFFFFF",
            ERarity.Uncommon => "#4CFF4C",
            ERarity.Rare => "#4C99FF",
            ERarity.Magic => "#CC4CFF",
            ERarity.Legendary => "#FF8033",
            _ => ColorText
        };
    }

    /// <summary>
    /// Writes nothing, not even a header, when the entity has no modifiers. The entity name
    /// prefixes the header, as in "Card modifiers".
    /// </summary>
    private void AppendModifiers(string entityName, Entity entity)
    {
        if (entity.Modifiers.Count == 0) return;

        AppendSectionHeader($"{entityName} modifiers");
        m_Builder.Append("[indent]\n");

        foreach (var modifier in entity.Modifiers)
            AppendModifier(modifier);

        m_Builder.Append("[/indent]\n");
    }


    private void AppendModifier(Modifier modifier)
    {
        // A modifier counts as debuffed as soon as it has at least one debuff source.
        var isDebuffed = modifier.DebuffSources.Count > 0;

        // The label is the id followed by the duration in square brackets.
        var label = $"{modifier.Id} [{modifier.Duration}]";
        if (isDebuffed)
        {
            // Debuffed modifiers are struck through and muted, and get an extra "(Debuffed)" line
            // after their tooltip.
            m_Builder.Append(WrapColor($"[s]{label}[/s]", ColorMuted));
        }
        else
        {
            m_Builder.Append(WrapColor(label, ColorModifier));
        }

        m_Builder.Append('\n');

        if (!string.IsNullOrWhiteSpace(modifier.ToolTip))
        {
            m_Builder.Append(WrapColor(modifier.ToolTip, ColorText));
            m_Builder.Append('\n');
        }

        if (isDebuffed)
        {
            m_Builder.Append(WrapColor("   (Debuffed)", ColorMuted));
            m_Builder.Append('\n');
        }
    }
}
