// The start of the Godot stand-in: it does the engine's part (what project.godot and the main scene
// would set up: the SettingsManager autoload, the Main scene with its screens, the board's viewport
// and camera), then runs a console that reads commands, runs frames until every tween has ended and
// prints what the screen shows.
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using FenveTro.Game.Utils;

namespace Godot.StandIn;

public static class Program
{
    public static int Main()
    {
        var session = new Session();
        Console.WriteLine("Donkeys and Droids on the Godot stand-in. Type help for the commands.");
        Console.Write(session.Screen());
        while (!session.HasQuit && Console.ReadLine() is { } line)
            Console.Write(session.Run(line));
        return session.ExitCode;
    }
}

public sealed class Session
{
    public const string Help = """
        Commands; a node is named by its name or the end of its path, such as Hand/Card_Move2, and a
        name with spaces goes in quotes:
          press <button>                          press a button
          click <control>                         click a control, such as a card to select it
          drag <card> <card or row> [before|after] drag a card onto a card or a row
          type <line edit> <text>                 type into a line edit
          select <option button> <item>           select an item by its label or index
          set <slider> <value>                    set a slider
          action <action> [seconds]               press an input action, such as options or
                                                  camera_rotate_left (held for the seconds given)
          cell <x> <y>                            click the board cell at hex (x, y)
          wait <seconds>                          let time pass
          show                                    print the screen
          quit                                    end the program

        """;

    private const int MaxSettleFrames = 120 * SceneTree.FramesPerSecond;

    private Control? m_Hovered;
    private string m_Clipboard = "";

    /// <summary>
    /// Starts the game; the engine's log goes to the writer given, else to user://logs/godot.log.
    /// </summary>
    public Session(TextWriter? log = null)
    {
        GD.Log = log ?? OpenLog();
        Input.Reset();
        DisplayServer.Clipboard = "";
        AudioStreamPlayer.Played.Clear();
        // Each start is a fresh run of the engine: the front end's singletons begin empty, as in a
        // new process, though tests start the game more than once in one.
        foreach (var (type, member) in new[] { (typeof(SettingsManager), "Instance"), (typeof(Tooltip), "Instance"), (typeof(global::Main), "Instance"), (typeof(CardRow), "s_SelectionContext") })
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            type.GetProperty(member, flags)?.SetValue(null, null);
            type.GetField(member, flags)?.SetValue(null, null);
        }

        Tree = new SceneTree();
        Tree.Root.AddChild(new SettingsManager { Name = "SettingsManager" });
        Tree.Root.AddChild(BuildMain());
        Settle();
    }

    public SceneTree Tree { get; }

    private static StreamWriter OpenLog()
    {
        var file = ProjectSettings.GlobalizePath("user://logs/godot.log");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        return new StreamWriter(file) { AutoFlush = true };
    }

    public bool HasQuit => Tree.QuitRequested;

    public int ExitCode => Tree.ExitCode;

    /// <summary>
    /// The main scene as the editor would have it: only the title screen shows at first.
    /// </summary>
    private static global::Main BuildMain()
    {
        var main = new global::Main { Name = "Main" };
        Add(main, new Background(), "Background");
        Add(main, new LogoScreen(), "LogoScreen");
        Add(main, new MetaGameScreen(), "MetaGameScreen", hidden: true);

        var coreLoop = Add(main, new CoreLoopScreen(), "CoreLoopScreen", hidden: true);
        var boardViewport = Add(Add(coreLoop, new Control(), "%BoardViewPortContainer"), new SubViewport(), "%BoardViewPort");
        // The scene gives each cell type its material; blank ones named after the types here.
        var materials = Enum.GetValues<FenveTro.Game.Board.ECellType>().Select(t => new StandardMaterial3D { ResourcePath = t.ToString() });
        var hexBoard = Add(Add(boardViewport, new BoardNode(), "%BoardNode"), new HexBoard3D { CellTypeMaterials = [.. materials] }, "HexBoard3D");
        Add(boardViewport, new BoardCameraController { HexBoard = hexBoard }, "BoardCameraController");

        var program = Add(coreLoop, new DonkeysAndDroids.ProgramScreen(), "%Program", hidden: true);
        Row(program, "Hand", select: true, multiSelect: true);
        Row(program, "Tape");
        Row(Add(coreLoop, new DrawGlitch(), "%Draw Glitch", hidden: true), "Deck", drag: false);
        var improve = Add(coreLoop, new Improve(), "%Improve", hidden: true);
        Row(improve, "Shop", select: true, multiSelect: true, drag: false);
        Row(improve, "Deck", drag: false);
        Row(Add(coreLoop, new Gamble(), "%Cosmic Rays", hidden: true), "Patches", select: true, drag: false);
        Row(Add(coreLoop, new BufferOverflow(), "%Buffer Overflow", hidden: true), "Hand", select: true, drag: false);
        Add(Add(coreLoop, new Tooltip(), "Tooltip"), new RichTextLabel(), "RichText");

        Add(main, new VictoryScreen(), "VictoryScreen", hidden: true);
        Add(Add(main, new OptionsMenu(), "OptionsMenu"), new TutorialScreen(), "%TutorialScreen", hidden: true);
        return main;
    }

    /// <summary>
    /// Adds a node as a scene holds it; a name with % is unique within the scene of its parent.
    /// </summary>
    private static T Add<T>(Node parent, T node, string name, bool hidden = false) where T : Node
    {
        node.Name = name.TrimStart('%');
        node.Owner = parent.Scene;
        node.UniqueNameInOwner = name.StartsWith('%');
        if (node is Control control)
            control.FillsParent = true;
        if (node is CanvasItem item)
            item.Visible = !hidden;
        parent.AddChild(node);
        return node;
    }

    private static void Row(Node screen, string name, bool select = false, bool multiSelect = false, bool drag = true) =>
        Add(screen, new CardRow { CardsCanSelect = select, SupportsMultiSelect = multiSelect, CardsCanDrag = drag }, "%" + name);

    /// <summary>
    /// Runs one console line; returns what the screen shows after it, or what went wrong.
    /// </summary>
    public string Run(string line)
    {
        var args = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
        if (args.Count == 0 || args[0].StartsWith('#'))
            return "";
        string Arg(int i) => i < args.Count ? args[i] : throw new ConsoleException($"{args[0]} needs more; try help");

        string note = "";
        try
        {
            switch (args[0])
            {
                case "help":
                    return Help;
                case "press":
                    var button = Find<BaseButton>(Arg(1));
                    if (button.Disabled)
                        throw new ConsoleException($"{button.Name} is disabled");
                    button.EmitPressed();
                    break;
                case "click":
                    Click(Find<Control>(Arg(1)));
                    break;
                case "drag":
                    note = Drag(Find<Control>(Arg(1)), Find<Control>(Arg(2)), args.ElementAtOrDefault(3) == "before");
                    break;
                case "type":
                    var edit = Find<LineEdit>(Arg(1));
                    if (!edit.Editable)
                        throw new ConsoleException($"{edit.Name} is not editable");
                    edit.Type(string.Join(' ', args.Skip(2)));
                    break;
                case "select":
                    Select(Find<OptionButton>(Arg(1)), Arg(2));
                    break;
                case "set":
                    Find<Range>(Arg(1)).Value = Number(Arg(2));
                    break;
                case "action":
                    Press(Arg(1), args.Count > 2 ? Number(args[2]) : 0);
                    break;
                case "cell":
                    ClickCell((int)Number(Arg(1)), (int)Number(Arg(2)));
                    break;
                case "wait":
                    Settle(Number(Arg(1)));
                    break;
                case "show":
                    break;
                case "quit":
                    Tree.Quit();
                    break;
                default:
                    throw new ConsoleException($"no command {args[0]}; try help");
            }
        }
        catch (ConsoleException e)
        {
            return $"! {e.Message}\n";
        }

        Settle();
        return HasQuit ? "" : note + Screen(line);
    }

    private static double Number(string text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : throw new ConsoleException($"{text} is not a number");

    /// <summary>
    /// Runs frames for at least the given time, then until every tween has ended.
    /// </summary>
    private void Settle(double seconds = 0)
    {
        int frames = Math.Max(2, (int)Math.Ceiling(seconds * SceneTree.FramesPerSecond));
        for (int i = 0; !HasQuit && (i < frames || (Tree.HasRunningTweens && i < MaxSettleFrames)); i++)
            Tree.Frame();
    }

    private T Find<T>(string path) where T : Node =>
        Shown(Tree.Root).OfType<T>().FirstOrDefault(n => ("/" + PathOf(n)).EndsWith("/" + path))
        ?? throw new ConsoleException($"no {typeof(T).Name} called {path} shows");

    private string PathOf(Node node) =>
        node.GetParent() is { } parent && parent != Tree.Root ? PathOf(parent) + "/" + node.Name : node.Name;

    private static IEnumerable<Node> Shown(Node parent) => parent.Children.Where(IsShown).SelectMany(c => Shown(c).Prepend(c));

    private static bool IsShown(Node node) => !node.IsFreed && node is not CanvasItem { Visible: false } and not Node3D { Visible: false };

    /// <summary>
    /// The pointer moves onto the control, which gets a left button press and release.
    /// </summary>
    private void Click(Control control)
    {
        Hover(control);
        control._GuiInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true, Position = control.Size / 2 });
        control._GuiInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = false, Position = control.Size / 2 });
    }

    private void Hover(Control control)
    {
        if (m_Hovered == control)
            return;
        if (GodotObject.IsInstanceValid(m_Hovered))
            m_Hovered!.EmitMouseExited();
        control.EmitMouseEntered();
        m_Hovered = control;
    }

    /// <summary>
    /// Drag and drop as the engine runs it: the source gives its drag data, every node hears that a
    /// drag began, the target may take the data on its left (before) or right side, and every node
    /// hears that it ended.
    /// </summary>
    private string Drag(Control source, Control target, bool before)
    {
        Hover(source);
        var data = source._GetDragData(source.Size / 2);
        if (data.Obj == null)
            throw new ConsoleException($"{source.Name} cannot be dragged");

        var root = Tree.Root;
        root.Dragging = true;
        Notify(Node.NotificationDragBegin);
        var at = target is CardControl
            ? new Vector2(target.Size.X * (before ? 0.25f : 0.75f), target.Size.Y / 2)
            : new Vector2(before ? 0 : target.Size.X, target.Size.Y / 2);
        bool dropped = target._CanDropData(at, data);
        if (dropped)
            target._DropData(at, data);
        root.Dragging = false;
        root.DragPreview?.QueueFree();
        root.DragPreview = null;
        Notify(Node.NotificationDragEnd);
        return dropped ? "" : $"! {target.Name} does not take {source.Name}\n";
    }

    private void Notify(long what)
    {
        foreach (var node in Tree.Root.Descendants())
            node._Notification((int)what);
    }

    private static void Select(OptionButton option, string item)
    {
        if (option.Disabled)
            throw new ConsoleException($"{option.Name} is disabled");
        int index = option.Items.FindIndex(i => i.Equals(item, StringComparison.OrdinalIgnoreCase));
        if (index < 0 && (!int.TryParse(item, out index) || index < 0 || index >= option.Items.Count))
            throw new ConsoleException($"{option.Name} has no item {item}");
        option.Selected = index;
    }

    /// <summary>
    /// Presses an input action for the time given (one frame at least), as a key would.
    /// </summary>
    private void Press(string action, double seconds)
    {
        Input.Press(action);
        Tree.Root.PushInput(new InputEventAction { Action = action, Pressed = true });
        Settle(seconds);
        Input.Release(action);
        Tree.Root.PushInput(new InputEventAction { Action = action, Pressed = false });
    }

    /// <summary>
    /// Points at the cell's place on the screen, as the board's camera shows it, and clicks there.
    /// </summary>
    private void ClickCell(int x, int y)
    {
        var board = Shown(Tree.Root).OfType<HexBoard3D>().FirstOrDefault() ?? throw new ConsoleException("the board does not show");
        var viewport = board.GetViewport();
        var world = new Hex(x, y).ToWorld();
        var point = viewport.GetCamera3D()!.UnprojectPosition(new Vector3(world.X, 0, world.Y));
        if (!viewport.GetVisibleRect().HasPoint(point))
            throw new ConsoleException($"cell ({x}, {y}) is off the screen");

        var position = ((viewport.GetParent() as Control)?.GlobalPosition ?? Vector2.Zero) + point;
        Tree.Root.PushInput(new InputEventMouseMotion { Position = position });
        Input.Press("cell_select");
        Tree.Root.PushInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true, Position = position });
        Input.Release("cell_select");
        Tree.Root.PushInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = false, Position = position });
    }

    /// <summary>
    /// What shows, under a line naming the command it follows: each visible control's text, the board's cells, what started playing and the
    /// clipboard when it changed.
    /// </summary>
    public string Screen(string after = "")
    {
        var text = new StringBuilder($"--- {after}".TrimEnd() + "\n");
        foreach (var child in Tree.Root.Children)
            Print(child, 0, text);
        foreach (var played in AudioStreamPlayer.Played)
            text.AppendLine("plays " + played);
        AudioStreamPlayer.Played.Clear();
        if (DisplayServer.Clipboard != m_Clipboard)
            text.AppendLine("clipboard: " + (m_Clipboard = DisplayServer.Clipboard));
        return text.ToString();
    }

    private static void Print(Node node, int depth, StringBuilder text)
    {
        if (!IsShown(node))
            return;
        if (Describe(node) is { } description)
        {
            var lines = description.Split('\n').Where(l => l.Trim().Length > 0).ToArray();
            text.Append(' ', 2 * depth).AppendLine(lines[0]);
            foreach (var line in lines.Skip(1))
                text.Append(' ', 2 * depth + 4).AppendLine(line.Trim());
            depth++;
        }

        if (node is CardControl)
            return;
        if (node is HexBoard3D board)
            PrintBoard(board, depth, text);
        else
            // Cards show in a row by where they stand.
            foreach (var child in node is CardRow ? node.Children.OrderBy(c => (c as Control)?.Position.Y).ThenBy(c => (c as Control)?.Position.X) : node.Children.AsEnumerable())
                Print(child, depth, text);
    }

    private static string? Describe(Node node) => node switch
    {
        CardControl card => $"{card.Name}: {card.Card?.Name}{Flags(card.Selected ? "selected" : null, card.Disabled ? "disabled" : null)}" +
                            string.Concat(Shown(card).OfType<ModifierIcon>().Select(i => $" +{i.Modifier?.Id}")),
        OptionButton option => $"{option.Name} [option{Flags(option.Disabled ? "disabled" : null)}] " +
                               $"{(option.Selected >= 0 ? option.Items[option.Selected] : "")} of {string.Join("/", option.Items)}",
        BaseButton button => $"{button.Name} [button{Flags(button.Disabled ? "disabled" : null, button.ButtonPressed ? "pressed" : null)}]" +
                             ((button as Button)?.Text is { Length: > 0 } label ? " " + label.Replace('\n', ' ') : "") +
                             (button.TooltipText.Length > 0 ? $" (tooltip: {button.TooltipText})" : ""),
        LineEdit edit => $"{edit.Name} [line edit{Flags(edit.Editable ? null : "read-only")}] {edit.Text}",
        RichTextLabel rich => $"{rich.Name}:\n" + Regex.Replace(rich.Text, @"\[/?(b|i|s|u|indent|color)(=[^\]]*)?\]", ""),
        // A label named only for its type is told apart by its parent, as in Energy/Label.
        Label label => $"{(label.Name == nameof(Label) ? $"{label.GetParent()!.Name}/" : "")}{label.Name}: {label.Text}",
        Range range => $"{range.Name} [slider] {range.Value.ToString(CultureInfo.InvariantCulture)}",
        Node2D => node.Name,
        Camera3D camera => $"{camera.Name} [camera at {Round(camera.GlobalPosition)}, looking {Round(-camera.GlobalTransform.Basis.Z)}]",
        CanvasItem or Node3D when node.IsScript => node.Name == node.GetType().Name ? node.Name : $"{node.Name} ({node.GetType().Name})",
        _ => null,
    };

    private static Vector3 Round(Vector3 v) => new(MathF.Round(v.X, 1), MathF.Round(v.Y, 1), MathF.Round(v.Z, 1));

    private static string Flags(params string?[] flags) => string.Concat(flags.OfType<string>().Select(f => ", " + f));

    /// <summary>
    /// The cells of each terrain but grass by their material, then one line per cell that shows
    /// something: its sprites' textures, its 3D labels and its debuff areas; then the selected cell.
    /// </summary>
    private static void PrintBoard(HexBoard3D board, int depth, StringBuilder text)
    {
        var cells = board.Children.OfType<Node3D>().Where(IsShown).OrderBy(c => HexOf(c).Y).ThenBy(c => HexOf(c).X).ToArray();
        foreach (var terrain in cells.SelectMany(c => c.Children.OfType<MeshInstance3D>())
                     .GroupBy(m => m.MaterialOverride?.ResourcePath ?? "")
                     .Where(g => g.Key is not ("" or nameof(FenveTro.Game.Board.ECellType.Grass)))
                     .OrderBy(g => g.Key))
            text.Append(' ', 2 * depth).AppendLine($"{terrain.Key}: {string.Join(" ", terrain.Select(m => HexOf(m.GetParent<Node3D>())))}");

        foreach (var node in cells)
        {
            var items = Shown(node).Select(n => n switch
            {
                Sprite3D sprite => sprite.Texture?.ResourcePath,
                Label3D label => $"\"{label.Text}\"",
                CorruptionArea area => area.Color == board.CorruptColor ? "corrupt area" : "interference area",
                _ => null,
            }).OfType<string>().ToArray();
            if (node.Name.ToString().StartsWith("Cell_") && items.Length > 0)
                text.Append(' ', 2 * depth).AppendLine($"cell {HexOf(node)}: {string.Join(" ", items)}");
        }
        if (board.SelectedCell is { } selected)
            text.Append(' ', 2 * depth).AppendLine($"selected cell {selected.Hex}");
    }

    private static Hex HexOf(Node3D node) => Hex.FromWorld(new System.Numerics.Vector2(node.Position.X, node.Position.Z));
}

internal sealed class ConsoleException(string message) : Exception(message);
