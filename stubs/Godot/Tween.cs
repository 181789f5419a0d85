// Stand-in for the Godot engine's tweens: steps run one after another, tweeners joined in parallel
// run together, values move linearly. A tween with nothing in it ends at once.
using System.Reflection;

namespace Godot;

public class Tween : RefCounted
{
    public enum TransitionType
    {
        Linear,
        Sine,
        Quint,
        Quart,
        Quad,
        Expo,
        Elastic,
        Cubic,
        Circ,
        Bounce,
        Back,
        Spring,
    }

    public enum EaseType
    {
        In,
        Out,
        InOut,
        OutIn,
    }

    private readonly List<List<Tweener>> m_Steps = [];
    private int m_Current;
    private bool m_DefaultParallel;
    private bool m_ParallelNext;
    private bool m_Killed;

    public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration) =>
        Append(new PropertyTweener(@object, property.ToString(), finalVal, duration));

    public MethodTweener TweenMethod(Callable method, Variant from, Variant to, double duration) =>
        Append(new MethodTweener(method, from, to, duration));

    public CallbackTweener TweenCallback(Callable callback) => Append(new CallbackTweener(callback));

    public IntervalTweener TweenInterval(double time) => Append(new IntervalTweener(time));

    /// <summary>
    /// From now on each tweener joins the one before it.
    /// </summary>
    public Tween SetParallel(bool parallel = true)
    {
        m_DefaultParallel = parallel;
        m_ParallelNext = parallel;
        return this;
    }

    /// <summary>
    /// The next tweener joins the one before it.
    /// </summary>
    public Tween Parallel()
    {
        m_ParallelNext = true;
        return this;
    }

    /// <summary>
    /// The transition is ignored in this stub, so every tweener moves linearly; Godot eases along
    /// the chosen curve.
    /// </summary>
    public Tween SetTrans(TransitionType trans) => this;

    /// <summary>
    /// The ease is ignored here as well; in Godot it shapes the transition curve.
    /// </summary>
    public Tween SetEase(EaseType ease) => this;

    public void Kill() => m_Killed = true;

    private T Append<T>(T tweener) where T : Tweener
    {
        if (!m_ParallelNext || m_Steps.Count == 0)
            m_Steps.Add([]);
        m_Steps[^1].Add(tweener);
        m_ParallelNext = m_DefaultParallel;
        return tweener;
    }

    /// <summary>
    /// Advances by delta seconds, carrying what a finished step leaves over into the next one;
    /// false once the tween has ended.
    /// </summary>
    internal bool Step(double delta)
    {
        while (!m_Killed && m_Current < m_Steps.Count)
        {
            double left = delta;
            bool done = true;
            foreach (var tweener in m_Steps[m_Current].ToArray())
            {
                done &= tweener.Advance(delta, out double rest);
                left = Math.Min(left, rest);
                if (m_Killed)
                    return false;
            }
            if (!done)
                return true;
            m_Current++;
            delta = left;
        }
        return false;
    }
}

public abstract class Tweener : RefCounted
{
    private readonly double m_Duration;
    private double m_Elapsed;
    private bool m_Started;
    private bool m_Finished;

    protected Tweener(double duration) => m_Duration = duration;

    /// <summary>
    /// Moves on by delta; rest is the time left over once finished.
    /// </summary>
    internal bool Advance(double delta, out double rest)
    {
        rest = delta;
        if (m_Finished)
            return true;
        if (!m_Started)
        {
            m_Started = true;
            Start();
        }
        m_Elapsed += delta;
        m_Finished = m_Elapsed >= m_Duration;
        Apply(m_Duration <= 0 ? 1 : (float)Math.Min(1, m_Elapsed / m_Duration));
        rest = m_Finished ? m_Elapsed - m_Duration : 0;
        return m_Finished;
    }

    protected virtual void Start()
    {
    }

    protected virtual void Apply(float t)
    {
    }

    /// <summary>
    /// Only Vector2, Vector3, Color and plain numbers are interpolated in this stub; Godot's tweens
    /// interpolate many more Variant types.
    /// </summary>
    internal static object Lerp(object from, object to, float t) => (from, to) switch
    {
        (Vector2 a, Vector2 b) => a + (b - a) * t,
        (Vector3 a, Vector3 b) => a + (b - a) * t,
        (Color a, Color b) => new Color(Mathf.Lerp(a.R, b.R, t), Mathf.Lerp(a.G, b.G, t), Mathf.Lerp(a.B, b.B, t), Mathf.Lerp(a.A, b.A, t)),
        _ => Convert.ToDouble(from) + (Convert.ToDouble(to) - Convert.ToDouble(from)) * t,
    };
}

/// <summary>
/// Tweens a property by its Godot name ("modulate", "pivot_offset", "modulate:a") or its C# name
/// ("YawDegrees"); the start value is read when the tweener starts.
/// </summary>
public class PropertyTweener : Tweener
{
    private readonly GodotObject m_Object;
    private readonly PropertyInfo m_Property;
    private readonly string? m_Component;
    private readonly object m_Final;
    private object m_Initial = 0f;

    internal PropertyTweener(GodotObject @object, string property, Variant finalVal, double duration) : base(duration)
    {
        var parts = property.Split(':');
        m_Object = @object;
        m_Property = @object.GetType().GetProperty(parts[0]) ??
                     @object.GetType().GetProperty(string.Concat(parts[0].Split('_').Select(w => char.ToUpperInvariant(w[0]) + w[1..])))!;
        m_Component = parts.Length > 1 ? parts[1].ToUpperInvariant() : null;
        m_Final = finalVal.Obj!;
    }

    /// <summary>
    /// Ignored as on Tween, so property tweens stay linear here, unlike in Godot.
    /// </summary>
    public PropertyTweener SetTrans(Tween.TransitionType trans) => this;

    public PropertyTweener SetEase(Tween.EaseType ease) => this;

    protected override void Start() => m_Initial = Get();

    protected override void Apply(float t)
    {
        if (GodotObject.IsInstanceValid(m_Object))
            Set(Lerp(m_Initial, m_Final, t));
    }

    private object Get()
    {
        var value = m_Property.GetValue(m_Object)!;
        return m_Component == null ? value : value.GetType().GetField(m_Component)!.GetValue(value)!;
    }

    private void Set(object value)
    {
        if (m_Component != null)
        {
            var whole = m_Property.GetValue(m_Object)!;
            var field = whole.GetType().GetField(m_Component)!;
            field.SetValue(whole, Convert.ChangeType(value, field.FieldType));
            value = whole;
        }
        m_Property.SetValue(m_Object, value.GetType() == m_Property.PropertyType ? value : Convert.ChangeType(value, m_Property.PropertyType));
    }
}

public class MethodTweener : Tweener
{
    private readonly Callable m_Method;
    private readonly Variant m_From;
    private readonly Variant m_To;

    internal MethodTweener(Callable method, Variant from, Variant to, double duration) : base(duration)
    {
        m_Method = method;
        m_From = from;
        m_To = to;
    }

    protected override void Apply(float t) => m_Method.Call(Variant.From(Lerp(m_From.Obj!, m_To.Obj!, t)));
}

public class CallbackTweener : Tweener
{
    private readonly Callable m_Callback;

    internal CallbackTweener(Callable callback) : base(0) => m_Callback = callback;

    protected override void Start() => m_Callback.Call();
}

public class IntervalTweener(double time) : Tweener(time);
