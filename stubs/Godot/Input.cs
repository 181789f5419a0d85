// Stand-in for the Godot engine's input: named actions that the console presses and releases, and
// the events it dispatches.
namespace Godot;

public enum MouseButton
{
    None,
    Left,
    Right,
    Middle,
    WheelUp,
    WheelDown,
}

public static class Input
{
    private static readonly Dictionary<string, long> s_Pressed = [];

    /// <summary>
    /// Gives only 0 or 1 and ignores exactMatch; Godot reports an analog strength for axes and
    /// triggers.
    /// </summary>
    public static float GetActionStrength(StringName action, bool exactMatch = false) => s_Pressed.ContainsKey(action!) ? 1 : 0;

    /// <summary>
    /// True from the press until the end of the next frame.
    /// </summary>
    public static bool IsActionJustPressed(StringName action, bool exactMatch = false) =>
        s_Pressed.TryGetValue(action!, out var frame) && (SceneTree.Current?.Frames ?? 0) <= frame + 1;

    internal static void Press(string action) => s_Pressed[action] = SceneTree.Current?.Frames ?? 0;

    internal static void Release(string action) => s_Pressed.Remove(action);

    internal static void Reset() => s_Pressed.Clear();
}

public class InputEvent : Resource
{
    public virtual bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => false;
}

public class InputEventAction : InputEvent
{
    public StringName Action { get; set; } = "";
    public bool Pressed { get; set; }

    public override bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => Pressed && Action == action;
}

public class InputEventFromWindow : InputEvent;

public class InputEventWithModifiers : InputEventFromWindow;

public class InputEventMouse : InputEventWithModifiers
{
    public Vector2 Position { get; set; }
}

public class InputEventMouseButton : InputEventMouse
{
    public MouseButton ButtonIndex { get; set; }
    public bool Pressed { get; set; }
}

public class InputEventMouseMotion : InputEventMouse;

public class InputEventJoypadButton : InputEvent;

public class InputEventJoypadMotion : InputEvent;
