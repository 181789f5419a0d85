// Stand-in for the Godot engine's GUI controls: their state, their signals as C# events, and drag
// and drop. Nothing is drawn; the start's console prints what they show.
namespace Godot;

public class Control : CanvasItem
{
    public enum LayoutPreset
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        CenterLeft,
        CenterTop,
        CenterRight,
        CenterBottom,
        Center,
        LeftWide,
        TopWide,
        RightWide,
        BottomWide,
        VcenterWide,
        HcenterWide,
        FullRect,
    }

    public enum MouseFilterEnum
    {
        Stop,
        Pass,
        Ignore,
    }

    private Vector2 m_Size;

    public event Action? MouseEntered;
    public event Action? MouseExited;

    /// <summary>
    /// A control the stand-in made in place of a scene's fills its parent.
    /// </summary>
    internal bool FillsParent { get; set; }

    public Vector2 Position { get; set; }

    public Vector2 Size
    {
        get => !FillsParent ? m_Size : GetParent() is Control parent ? parent.Size : Window.DefaultSize;
        set
        {
            FillsParent = false;
            m_Size = value;
        }
    }

    public Vector2 Scale { get; set; } = Vector2.One;
    public float Rotation { get; set; }
    public Vector2 PivotOffset { get; set; }
    public Vector2 CustomMinimumSize { get; set; }
    public MouseFilterEnum MouseFilter { get; set; }
    public string TooltipText { get; set; } = "";

    public Vector2 GlobalPosition
    {
        get => GetParent() is Control parent ? parent.GlobalPosition + Position : Position;
        set => Position = GetParent() is Control parent ? value - parent.GlobalPosition : value;
    }

    public Rect2 GetGlobalRect() => new(GlobalPosition, Size);

    /// <summary>
    /// Does nothing in this stub; in Godot it gives the control keyboard focus.
    /// </summary>
    public void GrabFocus()
    {
    }

    /// <summary>
    /// Only FullRect does anything here, making Size follow the parent; other presets just fix the
    /// current size, and keepOffsets is ignored, while Godot sets anchors and offsets.
    /// </summary>
    public void SetAnchorsPreset(LayoutPreset preset, bool keepOffsets = false)
    {
        if (preset == LayoutPreset.FullRect)
            FillsParent = true;
        else
            Size = Size;
    }

    public void SetDragPreview(Control control) => GetViewport().DragPreview = control;

    public virtual void _GuiInput(InputEvent @event)
    {
    }

    public virtual Variant _GetDragData(Vector2 atPosition) => default;

    public virtual bool _CanDropData(Vector2 atPosition, Variant data) => false;

    public virtual void _DropData(Vector2 atPosition, Variant data)
    {
    }

    internal void EmitMouseEntered() => MouseEntered?.Invoke();

    internal void EmitMouseExited() => MouseExited?.Invoke();
}

public class Container : Control;

public class BoxContainer : Container;

public class HBoxContainer : BoxContainer;

public class Panel : Control;

public class ColorRect : Control;

public class TextureRect : Control
{
    public Texture2D? Texture { get; set; }
}

public class Label : Control
{
    public string Text { get; set; } = "";
}

public class BaseButton : Control
{
    public event Action? Pressed;

    public bool Disabled { get; set; }
    public bool ButtonPressed { get; set; }

    internal void EmitPressed() => Pressed?.Invoke();
}

public class Button : BaseButton
{
    public string Text { get; set; } = "";
}

public class OptionButton : Button
{
    internal List<string> Items { get; } = [];

    public int Selected { get; set; } = -1;

    /// <summary>
    /// The id is dropped here, whereas Godot keeps it for each item.
    /// </summary>
    public void AddItem(string label, int id = -1) => Items.Add(label);

    public void Clear()
    {
        Items.Clear();
        Selected = -1;
    }
}

public class LineEdit : Control
{
    public delegate void TextChangedEventHandler(string newText);

    public event TextChangedEventHandler? TextChanged;

    public string Text { get; set; } = "";
    public bool Editable { get; set; } = true;

    /// <summary>
    /// What typing does: the text changes and TextChanged tells of it. Setting Text does not.
    /// </summary>
    internal void Type(string text)
    {
        Text = text;
        TextChanged?.Invoke(text);
    }
}

public class RichTextLabel : Control
{
    private readonly VScrollBar m_ScrollBar = new();

    public string Text { get; set; } = "";
    public bool BbcodeEnabled { get; set; }
    public TextServer.AutowrapMode AutowrapMode { get; set; }
    public bool ScrollActive { get; set; }

    public void Clear() => Text = "";

    public void ScrollToLine(int line) => m_ScrollBar.Value = line;

    public VScrollBar GetVScrollBar() => m_ScrollBar;
}

public class Range : Control
{
    public delegate void ValueChangedEventHandler(double value);

    private double m_Value;

    public event ValueChangedEventHandler? ValueChanged;

    /// <summary>
    /// No clamping here; Godot keeps Value within MinValue and MaxValue and snaps it to Step.
    /// </summary>
    public double Value
    {
        get => m_Value;
        set
        {
            if (m_Value == value)
                return;
            m_Value = value;
            ValueChanged?.Invoke(value);
        }
    }
}

public class Slider : Range;

public class HSlider : Slider;

public class ScrollBar : Range;

public class VScrollBar : ScrollBar;

public class TextServer : RefCounted
{
    public enum AutowrapMode
    {
        Off,
        Arbitrary,
        Word,
        WordSmart,
    }
}
