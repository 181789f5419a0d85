/*
 * Hex cell in odd-r offset coordinates for pointy-topped hexes, with odd rows shifted half a cell
 * right. Neighbours come from a per-parity offset table, and distance is computed in cube
 * coordinates. The world and pixel conversions map cells to and from a plane where a hex has size
 * 1 or the given size.
 */
using System;
using System.Numerics;

namespace FenveTro.Game.Utils;

public record struct Hex(int X, int Y)
{
    /// <summary>
    /// Indexed as [row parity, (int)EDirection]. The column order E, NE, NW, W, SW, SE must match
    /// EDirection's numeric values.
    /// </summary>
    private static readonly Hex[,] offsetDirections = new Hex[,]
    {
        // Even rows
        {
            new (1, 0), // E
            new (0, -1), // NE
            new (-1, -1), // NW
            new (-1, 0), // W
            new (-1, 1), // SW
            new (0, 1), // SE
        },
        // Odd rows
        {
            new (1, 0), // E
            new (1, -1), // NE
            new (0, -1), // NW
            new (-1, 0), // W
            new (0, 1), // SW
            new (1, 1), // SE
        },
    };

    public static int Distance(Hex a, Hex b)
    {
        // Step 1: Convert offset coordinates to cube coordinates
        // For pointy-topped hexes with odd-r offset:
        // cube.x = offset.x - (offset.y - (offset.y & 1)) / 2
        // cube.z = offset.y
        // cube.y = -x - z
        var (ax, ay, az) = a.ToCube();
        var (bx, by, bz) = b.ToCube();

        // Step 2: Largest axis difference in cube space
        int dx = Math.Abs(ax - bx);
        int dy = Math.Abs(ay - by);
        int dz = Math.Abs(az - bz);

        // Example: (0,0) and (1,1) become cube (0,0,0) and (1,-2,1), giving differences 1, 2 and
        // 1, so the distance is 2.
        return Math.Max(Math.Max(dx, dy), dz);
    }

    public static Hex FromWorld(Vector2 coords)
    {
        var qf = coords.X * MathF.Sqrt(3.0f) / 3.0f - coords.Y / 3.0f;
        var rf = coords.Y * 2.0f / 3.0f;
        var sf = -qf - rf;

        int q = (int)MathF.Round(qf);
        int s = (int)MathF.Round(sf);
        int r = (int)MathF.Round(rf);

        float qDiff = MathF.Abs(q - qf);
        float sDiff = MathF.Abs(s - sf);
        float rDiff = MathF.Abs(r - rf);

        // Rounding each axis on its own can break q + r + s = 0. Rebuilding the axis with the
        // largest rounding error from the other two restores it.
        if (qDiff > sDiff && qDiff > rDiff)
            q = -s - r;
        else if (sDiff > rDiff)
            s = -q - r;
        else
            r = -q - s;

        // Subtracting r's parity first makes the halving exact for negative rows too: r = -1 gives
        // (-1 - 1) / 2 = -1.
        int x = q + (r - (r & 1)) / 2;
        int y = r;

        return new Hex(x, y);
    }

    public static Hex FromPixel(Vector2 coords, float size)
    {
        return FromWorld(new Vector2(
            coords.X / size,
            coords.Y / size));
    }

    public Hex GetNeighbour(EDirection direction)
    {
        // Y & 1 stays 0 or 1 for negative Y as well, since -1 & 1 = 1.
        int parity = Y & 1;
        var offset = offsetDirections[parity, (int)direction];
        return new Hex(X + offset.X, Y + offset.Y);
    }

    public Vector2 ToWorld()
    {
        // Odd rows shift right by √3/2, and rows are 1.5 apart. Hex(0,1) maps to about (0.866,
        // 1.5), and FromWorld turns that back into (0,1).
        float x = MathF.Sqrt(3.0f) * (X + 0.5f * (Y & 1));
        float y = 1.5f * Y;
        return new (x, y);
    }

    public Vector2 ToPixel(float size)
    {
        var v = ToWorld();
        return new (v.X * size, v.Y * size);
    }
    
    public override string ToString()
    {
        return $"({X}, {Y})";
    }
    
    private (int x, int y, int z) ToCube()
    {
        // Convert using odd-r formula
        int cx = X - (Y - (Y & 1)) / 2;
        int cz = Y;
        int cy = -cx - cz;
        return (cx, cy, cz);
    }
}
