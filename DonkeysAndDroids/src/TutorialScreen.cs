/*
 * Shows a paged sequence of BBCode-formatted tutorial hints in a Godot control, one page at a
 * time. _Ready looks up the child nodes by unique name, wires the two buttons and shows the first
 * page. The Next button fades the text out, advances the page index in a tween callback and fades
 * it back in. Configure is the single place that writes the page text, the "n/total" counter and
 * the Next button's visibility; Restart resets opacity and index before calling it, and Close only
 * hides the control.
 */
using Godot;
using System;
using System.Linq;
using FenveTro.Game;

public partial class TutorialScreen : Control
{
    /// <summary>
    /// c_Energy and c_On open a BBCode colour tag and c_Off closes it, so a highlighted phrase is
    /// written as c_On + phrase + c_Off.
    /// </summary>
    private const string c_Energy = @"[color=#a5d6a7]";
    private const string c_On = @"[color=#ffcc80]";
    private const string c_Off = @"[/color]";

    /// <summary>
    /// Pages in display order, selected by the index passed to Configure. The array is built once
    /// during static initialization, including the terrain page, which lists every ECellType value
    /// with its Tooltip.GetCellDescription text.
    /// </summary>
    static readonly String[] s_Hints = new String[]
    {
        $"Your robot does not take direct orders – it runs {c_On}programs{c_Off}.\n" +
        $"For each assignment, your goal is to {c_On}deliver enough cargo{c_Off} to meet the target before you "
        + $"run out of {c_Energy}Energy{c_Off}.\n" +
        $"Move around the hex map, use {c_On}Interact{c_Off} to work with sheds, crates and towers, and try to do it "
        + $"in {c_On}as few instructions{c_Off} as possible. Efficient routes and short programs are rewarded in the "
        + $"final score.",

        $"The board consists of hexagonal shapes.\n\n" +
        $" - You can move the camera around with the {c_On}WASD{c_Off} keys.\n" +
        $" - You can rotate the view by 60 degrees using the {c_On}Q{c_Off} and {c_On}E{c_Off} keys.\n" +
        $" - Zoom in and out using the {c_On}R{c_Off} and {c_On}F{c_Off} keys or the {c_On}mouse wheel{c_Off}\n" +
        $" - Interact with the board and the cards with a {c_On}left mouse button click{c_Off}",

        $"Each program is a single pass through your {c_On}command tape{c_Off}.\n\n" +
        $" - Draw cards into your {c_On}hand{c_Off}.\n" +
        $" - Drag cards onto the tape up to its maximum {c_On}length{c_Off}.\n" +
        $" - Reorder, remove, or discard cards as needed (discarding costs {c_Energy}Energy{c_Off}).",

        $"When you press {c_On}Run{c_Off}, the tape executes left to right:\n\n" +
        $" - Most instructions spend {c_Energy}Energy{c_Off} to move, turn or interact.\n" +
        $" - Some cards are marked {c_On}Persistent{c_Off} and return to your deck after use. Others are discarded.\n" +
        $" - Zone and glitch effects may change how the remaining instructions behave.\n\n" +
        $"After execution, you return to planning the next program with whatever {c_Energy}Energy{c_Off} and map state " +
        $"you have left. Every program is a chance to refine your route.",

        $"Different hexes change how your robot behaves:\n\n" +
        $"{ String.Join('\n', Enum.GetValues<FenveTro.Game.Board.ECellType>().Select(c => $" - { c_On}{c }{c_Off}: {Tooltip.GetCellDescription(c) }")) }" +
        $"\nPlan your path so you rest on helpful tiles and cross bad terrain only when it’s worth the cost.",

        $"Points of interest are where the real work happens:\n\n" +
        $" - {c_On}Sheds{c_Off}: load and deliver cargo using {c_On}Interact{c_Off}.\n" +
        $" - {c_On}Crates{c_Off}: adjust your {c_On}Carry{c_Off} by picking up or dropping off contents.\n" +
        $" - {c_On}Donkeys{c_Off}: increase your {c_On}Max Carry{c_Off} so each trip is more productive.\n" +
        $" - {c_On}Interference towers{c_Off}: entering them applies special glitches to the " +
        $"{c_On}remaining{c_Off} tape.\n\n" +
        $"Short, high-value delivery loops between these points are usually better than wandering everywhere.",

        $"At the end of an assignment you’re judged on more than just success or failure. The game tracks:\n\n" +
        $" - Instructions and programs used (fewer is better).\n" +
        $" - Path length and tiles visited.\n" +
        $" - {c_Energy}Energy{c_Off} wasted by moving while carrying nothing.\n" +
        $" - Overspill from delivering more than requested..",

        $"In the {c_On}Improve{c_Off} step you upgrade your deck using {c_Energy}Energy{c_Off} as currency.\n\n" +
        $" - Buy {c_On}patch cards{c_Off} to add new instructions or upgrades.\n" +
        $" - {c_On}Reroll{c_Off} to see a new set of patches, at an increasing {c_Energy}Energy{c_Off} cost.\n" +
        $" - Use {c_On}Cosmic Rays{c_Off} to add a fancy new random card to your deck.\n" +
        $" - Use {c_On}Buffer Overflow{c_Off} to permanently destroy a card.\n\n" +
        $"Stronger cards are great, but a bloated deck is harder to program with. Trimming bad cards can be as powerful as buying new ones.",

        $"At the end of every round you draw a {c_On}Glitch{c_Off} card.\n" +
        $"You must decide:\n\n" +
        $" - {c_On}Accept{c_Off}: apply the effect immediately (it may change the map or your instructions).\n" +
        $" - {c_On}Defer{c_Off}: put it back on the stack. The next time you defer a glitch in this run, it costs more {c_Energy}Energy{c_Off}.\n\n" +
        $"Glitches can be temporary map-wide storms or permanent defects on a single instruction. Sometimes taking a small hit now is better than paying {c_Energy}Energy{c_Off} to delay it."
    };

    /// <summary>
    /// Text of the page being shown; _Ready copies it into the label just before Configure(0)
    /// replaces it.
    /// </summary>
    public string Text { get; private set; }

    /// <summary>
    /// Zero-based index into s_Hints; only the Next callback advances it and only Restart resets
    /// it.
    /// </summary>
    int m_CurrentHint;

    /// <summary>
    /// These nodes are assigned in _Ready, and Restart and Configure's button access use them
    /// without null checks, so both rely on _Ready having run first.
    /// </summary>
    Button? m_NextButton;
    Button? m_CloseButton;
    RichTextLabel? m_Text;
    Label? m_CounterLabel;

    public override void _Ready()
    {
        // The "%" paths look nodes up by scene-unique name, so they can sit anywhere in the owning
        // scene.
        m_CounterLabel = GetNode<Label>("%CounterLabel");
        m_Text = GetNode<RichTextLabel>("%Text");
        // BBCode must be on for the colour tags in s_Hints to render instead of showing literally.
        m_Text.BbcodeEnabled = true;
        m_Text.AutowrapMode = TextServer.AutowrapMode.WordSmart;
        // Scrolling lets longer pages, such as the generated terrain list, fit inside the label.
        m_Text.ScrollActive = true;

        m_NextButton = GetNode<Button>("%NextButton");
        m_NextButton.Pressed += OnNextButtonPressed;

        m_CloseButton = GetNode<Button>("%CloseButton");
        m_CloseButton.Pressed += OnCloseButtonPressed;

        if (m_Text != null)
        {
            m_Text.Text = Text;
            // With nine pages this shows the first one, sets the counter to "1/9" and leaves Next
            // visible.
            Configure(0);
        }
    }

    private void OnCloseButtonPressed()
    {
        // Hiding keeps m_CurrentHint, so showing the control again resumes on the same page unless
        // Restart is called.
        Visible = false;
    }

    private void OnNextButtonPressed()
    {
        // Tween steps run in sequence: a 0.25 s fade to alpha 0, the page swap, then a 0.25 s fade
        // back, so the text changes while invisible.
        Tween anim = GetTree().CreateTween();

        anim.TweenProperty(m_Text, "modulate", new Color(1,1,1, 0),0.25f);
        anim.TweenCallback(Callable.From(() =>
        {
            // The increment itself is unbounded; the stop comes from Next being hidden on the last
            // page and Configure ignoring indices past the end.
            ++m_CurrentHint;
            Configure(m_CurrentHint);
        }));
        anim.TweenProperty(m_Text, "modulate", new Color(1,1,1, 1),0.25f);
    }

    public void Restart()
    {
        // Opacity is set directly rather than tweened, so the first page appears at once.
        m_Text.Modulate = new Color(1, 1, 1, 1);
        m_CurrentHint = 0;
        Configure(m_CurrentHint);
    }

    public void Configure(int hint)
    {
        // An out-of-range index leaves the text, counter and button as they were; with nine pages,
        // index 9 keeps page 9 shown.
        if( hint >= s_Hints.Length) return;

        // Next is hidden only at index 8 of 9, so the user cannot page past the end.
        if (hint == s_Hints.Length - 1)
        {
            m_NextButton.Visible = false;
        }
        else
        {
            m_NextButton.Visible = true;
        }
        
        Text = s_Hints[hint];
        // Before _Ready the label is null, so only the Text property is updated.
        if (m_Text != null)
            m_Text.Text = Text;

        if (m_CounterLabel != null)
            m_CounterLabel.Text = $"{hint+1}/{s_Hints.Length}";
    }
}
