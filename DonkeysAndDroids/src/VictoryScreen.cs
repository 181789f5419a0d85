/*
 * Shows an end-of-assignment report as BBCode in a scrollable label and picks the continue
 * button's action. Configure disables input, builds the text via BuildStats, then appends fade-in
 * steps to the caller's tween that end by re-enabling the button. BuildStats sets m_Victory from
 * the board's sheds, and the subtitle and the button handler both read it, so Configure must run
 * first. While visible, the gamepad scroll actions move the label's scroll bar each frame.
 */
using System.Collections.Immutable;
using System.Linq;
using DonkeysAndDroids;
using FenveTro.Game.Data;
using FenveTro.Game.Pois;
using FenveTro.Game.GameState;
using Godot;

public partial class VictoryScreen : Control, IScreen
{
    /// <summary>
    /// Scroll bar units per second at full axis strength.
    /// </summary>
    [Export] public float GamepadScrollSpeed = 800f;

    [ExportGroup("Buttons")]
    [Export] private Button ContinueButton;

    [ExportGroup("Stats")]
    [Export] private RichTextLabel StatsLabel;

    /// <summary>
    /// True when no shed has packages left; set only in BuildStats.
    /// </summary>
    private bool m_Victory;

    private const string ColorTitle = "#ffd65c";
    private const string ColorSubtitle = "#aaaaaa";
    private const string ColorHeader = "#a5d6ff";
    private const string ColorLabel = "#cccccc";
    private const string ColorText = "#ffffff";
    private const string ColorGood = "#a5d6a7";
    private const string ColorBad = "#ef9a9a";
    private const string ColorMuted = "#9e9e9e";

    public override void _Ready()
    {
        ContinueButton.Pressed += OnContinueButtonPressed;

        // Configure and the scroll update return early when the label is unassigned.
        if (StatsLabel is not null)
        {
            // Needed for the color and bold tags built below to render.
            StatsLabel.BbcodeEnabled = true;
            StatsLabel.AutowrapMode = TextServer.AutowrapMode.Word;
            StatsLabel.Clear();
        }
    }

    public override void _Process(double delta)
    {
        UpdateGamepadScroll((float)delta);
    }

    private void UpdateGamepadScroll(float delta)
    {
        if (StatsLabel is null || !Visible)
            return;

        // Down minus up gives a signed axis, positive scrolling down; magnitudes under 0.1 are
        // treated as no input.
        float inputAxis = Input.GetActionStrength("tooltip_scroll_down") - Input.GetActionStrength("tooltip_scroll_up");
        if (Mathf.Abs(inputAxis) < 0.1f)
            return;

        var vscroll = StatsLabel.GetVScrollBar();
        if (vscroll is not null)
        {
            // Scaled by frame time so speed is frame-rate independent, e.g. down at 0.5, default
            // speed, 0.016 s frame: 0.5 * 800 * 0.016 = 6.4.
            vscroll.Value += inputAxis * GamepadScrollSpeed * delta;
        }
    }

    public void OnContinueButtonPressed()
    {
        // On victory the meta game starts; otherwise a next-assignment command is issued for the
        // current request.
        if (m_Victory)
        {
            Main.Instance.StartMetaGame();
        }
        else
        {
            var request = Main.Instance.CurrentRequest;
            Main.Instance.Execute(new FenveTro.Game.Execution.Commands.NextAssignmentCommand(request.RequestId));
        }
    }

    public void Deactivate()
    {
    }

    public void EnableInputs()
    {
        ContinueButton.Disabled = false;
    }

    public void DisableInputs()
    {
        ContinueButton.Disabled = true;
    }

    public void Activate()
    {
    }

    /// <summary>
    /// With no label or tween nothing happens: stats are not built and the button state is left
    /// unchanged.
    /// </summary>
    public void Configure(CoreLoop coreLoop, Tween tween)
    {
        if (StatsLabel is null || tween is null)
            return;

        DisableInputs();
        BuildStats(coreLoop);

        StatsLabel.Modulate = new Color(1f, 1f, 1f, 0f);
        ContinueButton.Modulate = new Color(1f, 1f, 1f, 0f);

        // Label fades over 0.6 s, a 0.2 s pause, button fades over 0.4 s, then EnableInputs; run
        // in sequence, input returns after 1.2 s.
        tween.TweenProperty(StatsLabel, "modulate:a", 1f, 0.6f)
            .SetTrans(Tween.TransitionType.Cubic)
            .SetEase(Tween.EaseType.Out);
        tween.TweenInterval(0.2f);
        tween.TweenProperty(ContinueButton, "modulate:a", 1f, 0.4f)
            .SetTrans(Tween.TransitionType.Cubic)
            .SetEase(Tween.EaseType.Out);
        tween.TweenCallback(Callable.From(EnableInputs));
    }

    public bool HandleResult(FenveTro.Game.Execution.Results.Result result, Tween tween)
    {
        // Always returns false for any result.
        return false;
    }

    private readonly System.Text.StringBuilder m_Builder = new();

    private void BuildStats(CoreLoop coreLoop)
    {
        var sheds = coreLoop.Board.Cells.Select(c => c.Poi as Shed).Where(s => s != null).ToArray();
        // With no sheds the sum is 0, which also counts as victory.
        m_Victory = sheds.Sum(s => s.Remaining) == 0;
        ContinueButton.Text = m_Victory ? "New assignment" : "Continue";

        m_Builder.Clear();

        AppendTitle("Execution report", GetAssignmentSubtitle(coreLoop));

        AppendSectionHeader("Programs");
        AppendKeyValue("Programs executed", coreLoop.ProgramsExecuted.ToString());
        AppendKeyValue("Programs remaining", coreLoop.ProgramCount.ToString());
        AppendKeyValue("Instructions used", coreLoop.InstructionsUsed.ToString());
        AppendKeyValue("Instructions remaining", coreLoop.PatchDeck.Count.ToString());

        AppendSectionHeader("Stats");
        int remainingPackages = sheds.Sum(s => s.Remaining);
        string remainingPackagesColor = remainingPackages == 0 ? ColorGood : ColorBad;
        AppendKeyValue("Deliveries pending", WrapColor(remainingPackages.ToString(), remainingPackagesColor));

        string notExecutedInstructionsColor = coreLoop.PatchDeck.Count == 0 ? ColorBad : ColorGood;
        AppendKeyValue("Cards not drawn", WrapColor(coreLoop.PatchDeck.Count.ToString(), notExecutedInstructionsColor));

        // Shown energy is current energy minus the end-of-program replenish, e.g. 7 and 5 show 2;
        // exactly 0 is colored bad.
        int remainingEnergy = coreLoop.Currency.Energy - Balancing.Instance.EndOfProgramEnergyReplenish;
        string remainingEnergyColor = remainingEnergy == 0 ? ColorBad : ColorGood;
        AppendKeyValue("Remaining energy", WrapColor(remainingEnergy.ToString(), remainingEnergyColor));

        AppendSectionHeader("Movement");
        AppendKeyValue("Path length", coreLoop.PathLength.ToString());
        AppendKeyValue("Tiles visited", coreLoop.CellsVisited.Count.ToString());

        AppendSectionHeader("Efficiency");
        string energyWastedColor = coreLoop.EnergyWasted == 0 ? ColorGood : ColorBad;
        AppendKeyValue("Energy wasted", WrapColor(coreLoop.EnergyWasted.ToString(), energyWastedColor));

        string overspill = coreLoop.Overspill > 0 ? WrapColor(coreLoop.Overspill.ToString(), ColorBad)
            : WrapColor(coreLoop.Overspill.ToString(), ColorGood);
        AppendKeyValue("Overspill", overspill);

        AppendSectionHeader("Assignment");
        AppendKeyValue("Total delivery", coreLoop.Currency.Delivery.ToString());
        AppendKeyValue("Glitches deferred", coreLoop.DeferGlitchCount.ToString());
        AppendKeyValue("Shop rerolls", coreLoop.RerollCount.ToString());

        StatsLabel.Text = m_Builder.ToString();
        StatsLabel.ScrollToLine(0);
    }

    private string GetAssignmentSubtitle(CoreLoop coreLoop)
    {
        // First match wins; m_Victory is already set by BuildStats before this call.
        if (m_Victory)
            return WrapColor("Victory! All goods delivered", ColorGood);

        if (coreLoop.Currency.Delivery <= 0)
            return WrapColor("No deliveries completed", ColorBad);

        // An assignment has gone well if the cap was not exceeded and energy was not wasted
        if (coreLoop.EnergyWasted == 0 && coreLoop.Overspill == 0)
            return WrapColor("Perfectly efficient run", ColorGood);

        // E.g. 3 wasted and 1 overspill still count as very efficient; 4 wasted falls through to
        // the last message.
        if (coreLoop.EnergyWasted <= 3 && coreLoop.Overspill <= 1)
            return WrapColor("Very efficient run", ColorGood);

        return WrapColor("Lots of room for optimization", ColorSubtitle);
    }

    private static string WrapColor(string text, string colorHex)
    {
        return $"[color={colorHex}]{text}[/color]";
    }

    private void AppendTitle(string title, string subtitle = null)
    {
        // Subtitle gets its own line only when non-empty; a newline always ends the title block.
        m_Builder.Append(WrapColor("[b]" + title + "[/b]", ColorTitle));
        if (!string.IsNullOrEmpty(subtitle))
        {
            m_Builder.Append('\n');
            m_Builder.Append(subtitle);
        }
        m_Builder.Append('\n');
    }

    private void AppendSectionHeader(string title)
    {
        // Leading newline leaves a blank line before each header.
        m_Builder.Append('\n');
        m_Builder.Append(WrapColor("[b]" + title + "[/b]", ColorHeader));
        m_Builder.Append('\n');
    }

    private void AppendKeyValue(string key, string value)
    {
        // The value may carry its own color tag, which then nests inside the white one.
        m_Builder
            .Append(WrapColor($"{key}: ", ColorLabel))
            .Append(WrapColor(value, ColorText))
            .Append('\n');
    }
}
