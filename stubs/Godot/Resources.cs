// Stand-in for the Godot engine's resources: blank textures, materials, meshes, scenes and audio
// streams that keep what scripts set on them, and a player that records what plays. No art or
// sound ships with the stand-in.
namespace Godot;

public class Texture : Resource;

public class Texture2D : Texture
{
    public Vector2 GetSize() => Vector2.Zero;
}

public class Material : Resource;

public class ShaderMaterial : Material
{
    private readonly Dictionary<StringName, Variant> m_Parameters = [];

    public void SetShaderParameter(StringName param, Variant value) => m_Parameters[param] = value;
}

public class BaseMaterial3D : Material
{
    public enum BillboardModeEnum
    {
        Disabled,
        Enabled,
        FixedY,
        ParticlesEnabled,
    }

    public enum ShadingModeEnum
    {
        Unshaded,
        PerPixel,
        PerVertex,
    }

    public enum TransparencyEnum
    {
        Disabled,
        Alpha,
        AlphaScissor,
        AlphaHash,
        AlphaDepthPrePass,
    }

    public Color AlbedoColor { get; set; } = new(1, 1, 1, 1);
    public bool NoDepthTest { get; set; }
    public ShadingModeEnum ShadingMode { get; set; } = ShadingModeEnum.PerPixel;
    public TransparencyEnum Transparency { get; set; }
}

public class StandardMaterial3D : BaseMaterial3D;

public class ParticleProcessMaterial : Material
{
    public Vector3 EmissionBoxExtents { get; set; }
}

public class Mesh : Resource
{
    public enum ArrayType
    {
        Vertex,
        Normal,
        Tangent,
        Color,
        TexUV,
        TexUV2,
        Custom0,
        Custom1,
        Custom2,
        Custom3,
        Bones,
        Weights,
        Index,
        Max,
    }

    public enum PrimitiveType
    {
        Points,
        Lines,
        LineStrip,
        Triangles,
        TriangleStrip,
    }
}

public class ArrayMesh : Mesh
{
    private readonly List<Collections.Array> m_Surfaces = [];

    public void AddSurfaceFromArrays(PrimitiveType primitive, Collections.Array arrays) => m_Surfaces.Add(arrays);
}

/// <summary>
/// A scene to instance; with no scene files, an instance is a new node of the type asked for.
/// </summary>
public class PackedScene : Resource
{
    public enum GenEditState
    {
        Disabled,
        Instance,
        Main,
        MainInherited,
    }

    public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => Activator.CreateInstance<T>();
}

public class AudioStream : Resource;

public class AudioStreamOggVorbis : AudioStream
{
    public bool Loop { get; set; }
}

public class AudioStreamMP3 : AudioStream
{
    public bool Loop { get; set; }
}

public class AudioStreamWav : AudioStream
{
    public enum LoopModeEnum
    {
        Disabled,
        Forward,
        PingPong,
        Backward,
    }

    public LoopModeEnum LoopMode { get; set; }
}

public class AudioStreamPlayer : Node
{
    /// <summary>
    /// What started playing since the console last showed the screen.
    /// </summary>
    internal static List<string> Played { get; } = [];

    public StringName Bus { get; set; } = "Master";
    public AudioStream? Stream { get; set; }
    public float VolumeDb { get; set; }
    public bool Playing { get; private set; }

    public void Play(float fromPosition = 0)
    {
        Playing = true;
        Played.Add($"{Bus}: {Stream?.ResourcePath}");
    }
}
