// Stand-in for the Godot engine's 3D nodes: transforms through the parent chain, looking at a
// point, and a perspective camera whose rays agree with its own projection to the screen. Nothing
// is rendered.
namespace Godot;

public class Node3D : Node
{
    public Transform3D Transform { get; set; } = Transform3D.Identity;
    public bool Visible { get; set; } = true;

    public Vector3 Position
    {
        get => Transform.Origin;
        set => Transform = new Transform3D(Transform.Basis, value);
    }

    public Basis Basis
    {
        get => Transform.Basis;
        set => Transform = new Transform3D(value, Transform.Origin);
    }

    public Vector3 Scale
    {
        get => Basis.Scale;
        set
        {
            var (basis, scale) = (Basis, Basis.Scale);
            Basis = new Basis(basis.X / scale.X * value.X, basis.Y / scale.Y * value.Y, basis.Z / scale.Z * value.Z);
        }
    }

    public Transform3D GlobalTransform
    {
        get => GetParent() is Node3D parent ? parent.GlobalTransform * Transform : Transform;
        set => Transform = GetParent() is Node3D parent ? parent.GlobalTransform.AffineInverse() * value : value;
    }

    public Vector3 GlobalPosition
    {
        get => GlobalTransform.Origin;
        set => GlobalTransform = new Transform3D(GlobalTransform.Basis, value);
    }

    /// <summary>
    /// Turns the node so that -Z (+Z with useModelFront) points at the target.
    /// </summary>
    public void LookAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
    {
        var origin = GlobalPosition;
        var forward = (target - origin).Normalized();
        var z = useModelFront ? forward : -forward;
        var x = (up ?? Vector3.Up).Cross(z);
        if (x.Length() < 1e-6f)
            return;
        x = x.Normalized();
        GlobalTransform = new Transform3D(new Basis(x, z.Cross(x), z), origin);
    }

    public void LookAtFromPosition(Vector3 position, Vector3 target, Vector3? up = null, bool useModelFront = false)
    {
        GlobalPosition = position;
        LookAt(target, up, useModelFront);
    }
}

public class VisualInstance3D : Node3D;

public class GeometryInstance3D : VisualInstance3D
{
    public Material? MaterialOverride { get; set; }
}

public class MeshInstance3D : GeometryInstance3D
{
    private readonly ShaderMaterial m_SceneMaterial = new();

    public Mesh? Mesh { get; set; }

    /// <summary>
    /// A scene's mesh would bring its material; without one the stand-in answers a blank shader
    /// material.
    /// </summary>
    public Material GetActiveMaterial(int surface) => MaterialOverride ?? m_SceneMaterial;
}

public class SpriteBase3D : GeometryInstance3D
{
    public BaseMaterial3D.BillboardModeEnum Billboard { get; set; }
    public bool Centered { get; set; } = true;
    public bool NoDepthTest { get; set; }
    public Vector2 Offset { get; set; }
    public float PixelSize { get; set; } = 0.01f;
}

public class Sprite3D : SpriteBase3D
{
    public Texture2D? Texture { get; set; }
}

public class Label3D : GeometryInstance3D
{
    public BaseMaterial3D.BillboardModeEnum Billboard { get; set; }
    public int FontSize { get; set; } = 32;
    public string Text { get; set; } = "";
}

/// <summary>
/// A perspective camera looking down its -Z axis, with a vertical field of view.
/// </summary>
public class Camera3D : Node3D
{
    public float Fov { get; set; } = 75;

    public Vector3 ProjectRayOrigin(Vector2 screenPoint) => GlobalPosition;

    public Vector3 ProjectRayNormal(Vector2 screenPoint)
    {
        var (size, tan) = (GetViewport().GetVisibleRect().Size, MathF.Tan(Mathf.DegToRad(Fov) / 2));
        var local = new Vector3((2 * screenPoint.X / size.X - 1) * tan * size.X / size.Y, (1 - 2 * screenPoint.Y / size.Y) * tan, -1);
        return (GlobalTransform.Basis * local).Normalized();
    }

    public Vector2 UnprojectPosition(Vector3 worldPoint)
    {
        var (size, tan) = (GetViewport().GetVisibleRect().Size, MathF.Tan(Mathf.DegToRad(Fov) / 2));
        var local = GlobalTransform.AffineInverse().Basis * (worldPoint - GlobalPosition);
        return new Vector2((local.X / -local.Z / (tan * size.X / size.Y) + 1) * size.X / 2, (1 - local.Y / -local.Z / tan) * size.Y / 2);
    }
}
