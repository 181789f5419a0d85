// Stand-in for the Godot engine's scene tree: nodes, the tree that runs their frames, and
// viewports that dispatch input. Scenes are not shipped: a node that a script looks up and that is
// missing is made on that first lookup, and exported node and resource members still empty when a
// node enters the tree are filled the same way.
using System.Reflection;

namespace Godot;

public enum InternalMode
{
    Disabled,
    Front,
    Back,
}

public class Node : GodotObject
{
    public const long NotificationDragBegin = 21;
    public const long NotificationDragEnd = 22;

    private readonly List<Node> m_Children = [];
    private StringName m_Name = "";
    private Node? m_Parent;
    private SceneTree? m_Tree;
    private bool m_Ready;

    public StringName Name
    {
        get => m_Name;
        set
        {
            m_Name = value;
            m_Parent?.MakeNameUnique(this);
        }
    }

    /// <summary>
    /// The scene this node belongs to; %Name lookups search the nodes that share it.
    /// </summary>
    public Node? Owner { get; set; }

    public bool UniqueNameInOwner { get; set; }

    internal bool IsInsideTree => m_Tree != null;

    internal IReadOnlyList<Node> Children => m_Children;

    /// <summary>
    /// A script of the front end, not one of the engine's own nodes: each is the root of a scene.
    /// </summary>
    internal bool IsScript => GetType().Namespace != typeof(Node).Namespace;

    public virtual void _EnterTree()
    {
    }

    public virtual void _Ready()
    {
    }

    public virtual void _Process(double delta)
    {
    }

    public virtual void _UnhandledInput(InputEvent @event)
    {
    }

    public virtual void _UnhandledKeyInput(InputEvent @event)
    {
    }

    public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
    {
        node.m_Parent = this;
        m_Children.Add(node);
        MakeNameUnique(node);
        if (m_Tree != null)
        {
            node.PropagateEnterTree(m_Tree);
            node.PropagateReady();
        }
    }

    public void MoveChild(Node childNode, int toIndex)
    {
        m_Children.Remove(childNode);
        m_Children.Insert(Math.Clamp(toIndex, 0, m_Children.Count), childNode);
    }

    public Collections.Array<Node> GetChildren(bool includeInternal = false) => [.. m_Children];

    public Node? GetParent() => m_Parent;

    public T GetParent<T>() where T : class => (T)(object)m_Parent!;

    public T? GetParentOrNull<T>() where T : class => m_Parent as T;

    public SceneTree GetTree() => m_Tree!;

    public Viewport GetViewport()
    {
        Node? node = this;
        while (node is not null and not Viewport)
            node = node.m_Parent;
        return (Viewport)node!;
    }

    public Tween CreateTween() => (m_Tree ?? SceneTree.Current!).CreateTween();

    public void QueueFree() => (m_Tree ?? SceneTree.Current)?.QueueFree(this);

    /// <summary>
    /// A new node of the same script with the same name; as a drag preview it needs no more.
    /// </summary>
    public Node Duplicate(int flags = 15)
    {
        var copy = (Node)Activator.CreateInstance(GetType())!;
        copy.m_Name = m_Name;
        return copy;
    }

    public T GetNode<T>(NodePath path) where T : class
    {
        Node node = this;
        var parts = path.ToString().Split('/');
        for (int i = 0; i < parts.Length; i++)
        {
            var part = parts[i];
            var found = part switch
            {
                "." => node,
                ".." => node.m_Parent,
                _ when part.StartsWith('%') => node.FindUnique(part[1..]),
                _ => node.m_Children.FirstOrDefault(c => c.Name == part),
            };
            // Made where a scene would have had it: under the asking node for a unique name, along
            // the path otherwise, of the type asked for at the end of the path.
            var type = i == parts.Length - 1 ? typeof(T) : typeof(Control).IsAssignableFrom(typeof(T)) ? typeof(Control) : typeof(Node);
            node = found ?? node.Make(type, part.TrimStart('%'), node.Scene, part.StartsWith('%'));
        }
        return (T)(object)node;
    }

    internal Node Scene => IsScript || Owner == null ? this : Owner;

    private Node? FindUnique(string name) =>
        Scene.Descendants().FirstOrDefault(n => n.UniqueNameInOwner && n.Owner == Scene && n.Name == name);

    internal IEnumerable<Node> Descendants()
    {
        foreach (var child in m_Children.ToArray())
        {
            yield return child;
            foreach (var descendant in child.Descendants())
                yield return descendant;
        }
    }

    /// <summary>
    /// A node the stand-in makes in place of a scene's; a control fills its parent.
    /// </summary>
    private Node Make(Type type, string name, Node owner, bool unique)
    {
        var node = (Node)Activator.CreateInstance(type)!;
        node.Name = name;
        node.Owner = owner;
        node.UniqueNameInOwner = unique;
        if (node is Control control)
            control.FillsParent = true;
        AddChild(node);
        return node;
    }

    private void MakeNameUnique(Node child)
    {
        string name = child.m_Name.ToString();
        if (name.Length == 0)
            name = child.GetType().Name;
        var unique = name;
        for (int n = 2; m_Children.Any(c => c != child && c.m_Name == unique); n++)
            unique = name + n;
        child.m_Name = unique;
    }

    internal void PropagateEnterTree(SceneTree tree)
    {
        if (m_Tree != null)
            return;
        FillExports();
        m_Tree = tree;
        _EnterTree();
        foreach (var child in m_Children.ToArray())
            child.PropagateEnterTree(tree);
    }

    internal void PropagateReady()
    {
        foreach (var child in m_Children.ToArray())
            child.PropagateReady();
        if (m_Ready || m_Tree == null)
            return;
        m_Ready = true;
        _Ready();
    }

    internal void Free()
    {
        m_Parent?.m_Children.Remove(this);
        m_Parent = null;
        foreach (var node in Descendants().Prepend(this))
        {
            node.IsFreed = true;
            node.m_Tree = null;
        }
    }

    /// <summary>
    /// What the scene would have set in the editor: exported nodes become children named after the
    /// member, exported resources blank placeholders named after it.
    /// </summary>
    private void FillExports()
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = GetType(); type != typeof(Node); type = type.BaseType!)
        {
            foreach (var field in type.GetFields(flags).Where(f => f.IsDefined(typeof(ExportAttribute)) && f.GetValue(this) == null))
                field.SetValue(this, Fill(field.Name, field.FieldType));
            foreach (var property in type.GetProperties(flags).Where(p => p.IsDefined(typeof(ExportAttribute)) && p.GetValue(this) == null))
                property.SetValue(this, Fill(property.Name, property.PropertyType));
        }
    }

    private object? Fill(string name, Type type)
    {
        if (typeof(Node).IsAssignableFrom(type))
            return m_Children.FirstOrDefault(c => c.Name == name) ?? Make(type, name, this, false);
        if (!typeof(Resource).IsAssignableFrom(type))
            return null;
        var resource = (Resource)Activator.CreateInstance(type)!;
        resource.ResourcePath = name;
        return resource;
    }
}

public class MainLoop : GodotObject;

/// <summary>
/// Runs the frames: a fixed step of 1/60 s in which every node processes in tree order, then the
/// tweens step, then queued nodes are freed.
/// </summary>
public class SceneTree : MainLoop
{
    internal const int FramesPerSecond = 60;

    private readonly List<Tween> m_Tweens = [];
    private readonly List<Node> m_FreeQueue = [];

    public SceneTree()
    {
        Current = this;
        Root = new Window { Name = "root" };
        Root.PropagateEnterTree(this);
        Root.PropagateReady();
    }

    internal static SceneTree? Current { get; private set; }

    public Window Root { get; }

    internal long Frames { get; private set; }

    internal bool QuitRequested { get; private set; }

    internal int ExitCode { get; private set; }

    internal bool HasRunningTweens => m_Tweens.Count > 0;

    public Tween CreateTween()
    {
        var tween = new Tween();
        m_Tweens.Add(tween);
        return tween;
    }

    public void Quit(int exitCode = 0)
    {
        QuitRequested = true;
        ExitCode = exitCode;
    }

    internal void QueueFree(Node node) => m_FreeQueue.Add(node);

    internal void Frame()
    {
        const double delta = 1.0 / FramesPerSecond;
        Frames++;
        foreach (var node in Root.Descendants().ToArray())
            if (node.IsInsideTree)
                node._Process(delta);
        foreach (var tween in m_Tweens.ToArray())
            if (!tween.Step(delta))
                m_Tweens.Remove(tween);
        foreach (var node in m_FreeQueue.ToArray())
            node.Free();
        m_FreeQueue.Clear();
    }
}

/// <summary>
/// Hands input to its own nodes, not to those of viewports inside it; a viewport inside a control
/// sees the pointer relative to that control.
/// </summary>
public class Viewport : Node
{
    private bool m_InputHandled;
    private Vector2 m_MousePosition;

    internal Vector2 Size => GetParent() is Control parent ? parent.Size : Window.DefaultSize;

    internal bool Dragging { get; set; }

    internal Control? DragPreview { get; set; }

    public Camera3D? GetCamera3D() => OwnNodes().OfType<Camera3D>().FirstOrDefault();

    public Vector2 GetMousePosition() => m_MousePosition;

    public Rect2 GetVisibleRect() => new(Vector2.Zero, Size);

    public bool GuiIsDragging() => Dragging;

    public bool IsInputHandled() => m_InputHandled;

    public void SetInputAsHandled() => m_InputHandled = true;

    public void PushInput(InputEvent @event, bool inLocalCoords = false)
    {
        if (@event is InputEventMouse mouse)
        {
            mouse = (InputEventMouse)mouse.Duplicate();
            if (!inLocalCoords && GetParent() is Control parent)
                mouse.Position -= parent.GlobalPosition;
            m_MousePosition = mouse.Position;
            @event = mouse;
        }

        m_InputHandled = false;
        var nodes = OwnNodes().Reverse().ToArray();
        if (@event is InputEventAction)
            foreach (var node in nodes.TakeWhile(_ => !m_InputHandled))
                node._UnhandledKeyInput(@event);
        foreach (var node in nodes.TakeWhile(_ => !m_InputHandled))
            node._UnhandledInput(@event);
    }

    private IEnumerable<Node> OwnNodes() => Own(this);

    private static IEnumerable<Node> Own(Node parent) =>
        parent.Children.ToArray().SelectMany(c => c is Viewport ? new[] { c } : Own(c).Prepend(c));
}

public class Window : Viewport
{
    internal static readonly Vector2 DefaultSize = new(1280, 720);
}

public class SubViewport : Viewport;

public class CanvasLayer : Node;

public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;
    public Color Modulate { get; set; } = new(1, 1, 1, 1);
    public int ZIndex { get; set; }
    public Material? Material { get; set; }
}

public class Node2D : CanvasItem
{
    public Vector2 Position { get; set; }
}

public class GpuParticles2D : Node2D
{
    /// <summary>
    /// A scene gives the particles their process material; the stand-in a blank one.
    /// </summary>
    public Material? ProcessMaterial { get; set; } = new ParticleProcessMaterial();
}
