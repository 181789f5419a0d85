// Stand-in for the Godot engine (GodotSharp's core types): objects with signals, names, paths,
// variants, callables, resources and the engine's static helpers. Written from what the front end
// calls, with GodotSharp's signatures; the engine itself cannot run on these machines.
using System.Globalization;
using System.Reflection;

namespace Godot;

public enum Error
{
    Ok = 0,
    Failed = 1,
    FileNotFound = 7,
}

public enum PropertyHint
{
    None = 0,
    MultilineText = 18,
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") : Attribute
{
    public PropertyHint Hint { get; } = hint;
    public string HintString { get; } = hintString;
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportCategoryAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportGroupAttribute(string name, string prefix = "") : Attribute
{
    public string Name { get; } = name;
    public string Prefix { get; } = prefix;
}

[AttributeUsage(AttributeTargets.Delegate)]
public sealed class SignalAttribute : Attribute;

public sealed class StringName : IEquatable<StringName>
{
    private readonly string m_Name;

    public StringName(string name) => m_Name = name;

    public static implicit operator StringName(string from) => new(from);
    public static implicit operator string?(StringName? from) => from?.m_Name;

    public bool Equals(StringName? other) => other is not null && other.m_Name == m_Name;
    public override bool Equals(object? obj) => obj is StringName other && Equals(other);
    public override int GetHashCode() => m_Name.GetHashCode();
    public static bool operator ==(StringName? left, StringName? right) => left?.m_Name == right?.m_Name;
    public static bool operator !=(StringName? left, StringName? right) => !(left == right);
    public override string ToString() => m_Name;
}

public sealed class NodePath(string path)
{
    public static implicit operator NodePath(string from) => new(from);
    public override string ToString() => path;
}

/// <summary>
/// Any value the engine passes around; it holds the C# value as it is.
/// </summary>
public readonly struct Variant
{
    private Variant(object? obj) => Obj = obj;

    public object? Obj { get; }

    public GodotObject? AsGodotObject() => Obj as GodotObject;

    internal static Variant From(object? obj) => new(obj);

    public static implicit operator Variant(bool from) => new(from);
    public static implicit operator Variant(int from) => new(from);
    public static implicit operator Variant(float from) => new(from);
    public static implicit operator Variant(double from) => new(from);
    public static implicit operator Variant(string from) => new(from);
    public static implicit operator Variant(Color from) => new(from);
    public static implicit operator Variant(Vector2 from) => new(from);
    public static implicit operator Variant(Vector3 from) => new(from);
    public static implicit operator Variant(GodotObject from) => new(from);
    public static implicit operator Variant(GodotObject[] from) => new(from);
    public static implicit operator Variant(Vector2[] from) => new(from);
    public static implicit operator Variant(Vector3[] from) => new(from);
    public static implicit operator Variant(int[] from) => new(from);

    public static explicit operator float(Variant from) => Convert.ToSingle(from.Obj, CultureInfo.InvariantCulture);

    public override string ToString() => Obj?.ToString() ?? "<null>";
}

/// <summary>
/// A method to call later: a script method found by name on its object, or a C# delegate.
/// </summary>
public readonly struct Callable
{
    private readonly GodotObject? m_Target;
    private readonly StringName? m_Method;
    private readonly Delegate? m_Delegate;

    public Callable(GodotObject target, StringName method)
    {
        m_Target = target;
        m_Method = method;
        m_Delegate = null;
    }

    private Callable(Delegate @delegate)
    {
        m_Target = null;
        m_Method = null;
        m_Delegate = @delegate;
    }

    public static Callable From(Action action) => new(action);
    public static Callable From<T0>(Action<T0> action) => new(action);
    public static Callable From<TResult>(Func<TResult> func) => new(func);

    public Variant Call(params Variant[] args)
    {
        if (m_Delegate != null)
            return Variant.From(m_Delegate.DynamicInvoke(Arguments(m_Delegate.Method.GetParameters(), args)));

        string name = m_Method!;
        var method = Methods(m_Target!.GetType()).First(m => m.Name == name && m.GetParameters().Length == args.Length);
        return Variant.From(method.Invoke(m_Target, Arguments(method.GetParameters(), args)));
    }

    private static IEnumerable<MethodInfo> Methods(Type? type)
    {
        for (; type != null; type = type.BaseType)
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                yield return method;
    }

    private static object?[] Arguments(ParameterInfo[] parameters, Variant[] args) =>
        parameters.Select((p, i) => args[i].Obj is { } value && !p.ParameterType.IsInstanceOfType(value)
            ? Convert.ChangeType(value, p.ParameterType, CultureInfo.InvariantCulture)
            : args[i].Obj).ToArray();
}

public class GodotObject
{
    private readonly Dictionary<StringName, List<Callable>> m_Connections = [];

    internal bool IsFreed { get; set; }

    /// <summary>
    /// Flags are ignored and a repeated connection is added again, so it runs twice; Godot rejects
    /// a callable already connected to the signal.
    /// </summary>
    public Error Connect(StringName signal, Callable callable, uint flags = 0)
    {
        if (!m_Connections.TryGetValue(signal, out var callables))
            m_Connections[signal] = callables = [];
        callables.Add(callable);
        return Error.Ok;
    }

    public Error EmitSignal(StringName signal, params Variant[] args)
    {
        if (m_Connections.TryGetValue(signal, out var callables))
            foreach (var callable in callables.ToArray())
                callable.Call(args);
        return Error.Ok;
    }

    public static bool IsInstanceValid(GodotObject? instance) => instance is { IsFreed: false };

    public virtual void _Notification(int what)
    {
    }
}

public class RefCounted : GodotObject;

public class Resource : RefCounted
{
    public string ResourcePath { get; set; } = "";

    /// <summary>
    /// The subresources flag is ignored and the copy is shallow; Godot duplicates subresources when
    /// it is true.
    /// </summary>
    public Resource Duplicate(bool subresources = false) => (Resource)MemberwiseClone();
}

public static class ResourceLoader
{
    /// <summary>
    /// No resources ship with the stand-in: a load gives a blank placeholder of the asked type that
    /// remembers its path, and nothing for an empty path.
    /// </summary>
    public static T? Load<T>(string path, string? typeHint = null) where T : class
    {
        // Unlike Godot, which reuses the cached resource for a path, each call here makes a new
        // object, and typeHint is unused.
        if (string.IsNullOrEmpty(path))
            return null;
        var resource = (Resource)Activator.CreateInstance(typeof(T))!;
        resource.ResourcePath = path;
        return resource as T;
    }
}

public static class GD
{
    /// <summary>
    /// Where the engine's log goes; the start opens user://logs/godot.log for it, so standard output
    /// shows the screen alone.
    /// </summary>
    internal static TextWriter Log { get; set; } = TextWriter.Null;

    public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path)!;

    public static void Print(string what) => Log.WriteLine(what);

    public static void PushWarning(string message) => Log.WriteLine("WARNING: " + message);
}

public static class Time
{
    /// <summary>
    /// Counts from frames at the fixed FramesPerSecond, so time only passes as frames do; Godot
    /// gives real milliseconds since start.
    /// </summary>
    public static ulong GetTicksMsec() => (ulong)((SceneTree.Current?.Frames ?? 0) * 1000 / SceneTree.FramesPerSecond);
}

public static class DisplayServer
{
    internal static string Clipboard { get; set; } = "";

    public static void ClipboardSet(string clipboard) => Clipboard = clipboard;
}

public static class AudioServer
{
    private static readonly string[] s_Buses = ["Master", "Music", "Sfx"];
    private static readonly float[] s_Volumes = new float[s_Buses.Length];

    public static int GetBusIndex(StringName busName) => Array.IndexOf(s_Buses, (string)busName!);

    /// <summary>
    /// The volume is only stored; nothing plays sound in this stub.
    /// </summary>
    public static void SetBusVolumeDb(int busIdx, float volumeDb) => s_Volumes[busIdx] = volumeDb;
}

public static class ProjectSettings
{
    /// <summary>
    /// "user://" is the folder that the environment variable GODOT_USER_DIR names, else a folder in
    /// the user's local data.
    /// </summary>
    public static string GlobalizePath(string path) => path.StartsWith("user://")
        ? Path.Combine(Environment.GetEnvironmentVariable("GODOT_USER_DIR") ??
                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DonkeysAndDroids"),
                       path["user://".Length..])
        : path;
}

/// <summary>
/// A text file of sections and keys, as Godot writes it.
/// </summary>
public class ConfigFile : RefCounted
{
    private readonly Dictionary<string, Dictionary<string, Variant>> m_Sections = [];

    public void SetValue(string section, string key, Variant value)
    {
        if (!m_Sections.TryGetValue(section, out var keys))
            m_Sections[section] = keys = [];
        keys[key] = value;
    }

    /// <summary>
    /// A missing section or key gives the default silently; Godot reports an error when no default
    /// is passed.
    /// </summary>
    public Variant GetValue(string section, string key, Variant @default = default) =>
        m_Sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value) ? value : @default;

    public Error Load(string path)
    {
        var file = ProjectSettings.GlobalizePath(path);
        if (!File.Exists(file))
            return Error.FileNotFound;

        string section = "";
        foreach (var line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            if (line.StartsWith('['))
                section = line.Trim('[', ']');
            else if (line.Split('=', 2) is [var key, var text])
                SetValue(section, key.Trim(), double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : text.Trim().Trim('"'));
        }
        return Error.Ok;
    }

    public Error Save(string path)
    {
        var file = ProjectSettings.GlobalizePath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllLines(file, m_Sections.SelectMany(s =>
            s.Value.Select(k => $"{k.Key}={Format(k.Value.Obj)}").Prepend($"[{s.Key}]").Append("")));
        return Error.Ok;
    }

    private static string Format(object? value) => value switch
    {
        string text => $"\"{text}\"",
        IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
        _ => $"{value}"
    };
}
