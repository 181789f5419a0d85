// Stand-in for the Godot engine's math types: vectors, colours, rectangles, bases and transforms,
// with the members the front end uses and what the stand-in's 3D needs.
using System.Globalization;

namespace Godot;

public enum EulerOrder
{
    Xyz,
    Xzy,
    Yxz,
    Yzx,
    Zxy,
    Zyx,
}

public struct Vector2(float x, float y) : IEquatable<Vector2>
{
    public float X = x;
    public float Y = y;

    public static Vector2 Zero => new(0, 0);
    public static Vector2 One => new(1, 1);

    public readonly float LengthSquared() => X * X + Y * Y;

    public static Vector2 operator +(Vector2 left, Vector2 right) => new(left.X + right.X, left.Y + right.Y);
    public static Vector2 operator -(Vector2 left, Vector2 right) => new(left.X - right.X, left.Y - right.Y);
    public static Vector2 operator *(Vector2 left, Vector2 right) => new(left.X * right.X, left.Y * right.Y);
    public static Vector2 operator *(Vector2 vec, float scale) => new(vec.X * scale, vec.Y * scale);
    public static Vector2 operator /(Vector2 vec, float divisor) => new(vec.X / divisor, vec.Y / divisor);
    public static bool operator ==(Vector2 left, Vector2 right) => left.Equals(right);
    public static bool operator !=(Vector2 left, Vector2 right) => !left.Equals(right);

    public readonly bool Equals(Vector2 other) => X == other.X && Y == other.Y;
    public override readonly bool Equals(object? obj) => obj is Vector2 other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y);
    public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y})");
}

public struct Vector3(float x, float y, float z) : IEquatable<Vector3>
{
    public float X = x;
    public float Y = y;
    public float Z = z;

    public static Vector3 Zero => new(0, 0, 0);
    public static Vector3 One => new(1, 1, 1);
    public static Vector3 Up => new(0, 1, 0);

    public readonly float Length() => MathF.Sqrt(Dot(this));
    public readonly float Dot(Vector3 with) => X * with.X + Y * with.Y + Z * with.Z;
    public readonly Vector3 Cross(Vector3 with) => new(Y * with.Z - Z * with.Y, Z * with.X - X * with.Z, X * with.Y - Y * with.X);
    public readonly Vector3 Normalized() => Length() is > 0 and var length ? this / length : this;

    public static Vector3 operator +(Vector3 left, Vector3 right) => new(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
    public static Vector3 operator -(Vector3 left, Vector3 right) => new(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
    public static Vector3 operator -(Vector3 vec) => new(-vec.X, -vec.Y, -vec.Z);
    public static Vector3 operator *(Vector3 vec, float scale) => new(vec.X * scale, vec.Y * scale, vec.Z * scale);
    public static Vector3 operator /(Vector3 vec, float divisor) => new(vec.X / divisor, vec.Y / divisor, vec.Z / divisor);
    public static bool operator ==(Vector3 left, Vector3 right) => left.Equals(right);
    public static bool operator !=(Vector3 left, Vector3 right) => !left.Equals(right);

    public readonly bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
    public override readonly bool Equals(object? obj) => obj is Vector3 other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
    public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y}, {Z})");
}

public struct Color(float r, float g, float b, float a = 1f) : IEquatable<Color>
{
    public float R = r;
    public float G = g;
    public float B = b;
    public float A = a;

    public static bool operator ==(Color left, Color right) => left.Equals(right);
    public static bool operator !=(Color left, Color right) => !left.Equals(right);

    public readonly bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
    public override readonly bool Equals(object? obj) => obj is Color other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
    public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({R}, {G}, {B}, {A})");
}

public struct Rect2
{
    public Rect2(Vector2 position, Vector2 size)
    {
        Position = position;
        Size = size;
    }

    public Rect2(float x, float y, float width, float height) : this(new Vector2(x, y), new Vector2(width, height))
    {
    }

    public Vector2 Position { get; set; }
    public Vector2 Size { get; set; }

    public readonly bool HasPoint(Vector2 point) =>
        point.X >= Position.X && point.Y >= Position.Y && point.X < Position.X + Size.X && point.Y < Position.Y + Size.Y;
}

/// <summary>
/// A 3×3 matrix by its columns X, Y and Z, the local axes it maps to.
/// </summary>
public struct Basis(Vector3 x, Vector3 y, Vector3 z)
{
    public Vector3 X = x;
    public Vector3 Y = y;
    public Vector3 Z = z;

    public static Basis Identity => new(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));

    /// <summary>
    /// This basis turned by the angle (radians) about the axis, counter-clockwise looking down the
    /// axis.
    /// </summary>
    public readonly Basis Rotated(Vector3 axis, float angle)
    {
        var (n, cos, sin) = (axis.Normalized(), MathF.Cos(angle), MathF.Sin(angle));
        Vector3 Rotate(Vector3 v) => v * cos + n.Cross(v) * sin + n * (n.Dot(v) * (1 - cos));
        return new Basis(Rotate(X), Rotate(Y), Rotate(Z));
    }

    /// <summary>
    /// The order argument is ignored and YXZ angles always come back, while Godot decomposes in the
    /// order asked.
    /// </summary>
    public readonly Vector3 GetEuler(EulerOrder order = EulerOrder.Yxz)
    {
        // Only the YXZ order is read by the front end: yaw about Y, then pitch, then roll.
        return new Vector3(MathF.Asin(Math.Clamp(-Z.Y, -1, 1)), MathF.Atan2(Z.X, Z.Z), MathF.Atan2(X.Y, Y.Y));
    }

    internal readonly Vector3 Scale => new(X.Length(), Y.Length(), Z.Length());

    internal readonly Basis Transposed() => new(new Vector3(X.X, Y.X, Z.X), new Vector3(X.Y, Y.Y, Z.Y), new Vector3(X.Z, Y.Z, Z.Z));

    internal readonly Basis Inverse()
    {
        // Columns may be scaled but stay orthogonal, as the stand-in only rotates and scales.
        var scale = Scale;
        // Dividing each column by its squared length and transposing inverts a rotation-and-scale
        // basis: a column of length 2 has length 0.5 in the inverse. Godot inverts any invertible
        // basis, skewed ones too.
        return new Basis(X / (scale.X * scale.X), Y / (scale.Y * scale.Y), Z / (scale.Z * scale.Z)).Transposed();
    }

    public static Vector3 operator *(Basis basis, Vector3 v) => basis.X * v.X + basis.Y * v.Y + basis.Z * v.Z;
    public static Basis operator *(Basis left, Basis right) => new(left * right.X, left * right.Y, left * right.Z);
}

public struct Transform3D(Basis basis, Vector3 origin)
{
    public Basis Basis = basis;
    public Vector3 Origin = origin;

    public static Transform3D Identity => new(Basis.Identity, Vector3.Zero);

    internal readonly Transform3D AffineInverse()
    {
        var inverse = Basis.Inverse();
        return new Transform3D(inverse, -(inverse * Origin));
    }

    public static Transform3D operator *(Transform3D left, Transform3D right) =>
        new(left.Basis * right.Basis, left.Basis * right.Origin + left.Origin);
}

public static class Mathf
{
    public const float Pi = MathF.PI;

    public static float Abs(float s) => MathF.Abs(s);
    public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Cos(float s) => MathF.Cos(s);
    public static float Sin(float s) => MathF.Sin(s);
    public static float DegToRad(float deg) => deg * Pi / 180f;
    public static float RadToDeg(float rad) => rad * 180f / Pi;
    public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
    public static float Max(float a, float b) => MathF.Max(a, b);
    public static int PosMod(int a, int b) => (a % b + b) % b;
    public static int RoundToInt(float s) => (int)MathF.Round(s);

    public static float Wrap(float value, float min, float max)
    {
        float range = max - min;
        return range == 0 ? min : min + ((value - min) % range + range) % range;
    }
}
