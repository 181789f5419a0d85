/*
 * Builds a single-surface Godot mesh of a flat hexagon of radius 1 on the XZ plane, with a raised
 * top and a thin beveled rim. The top is a six-triangle fan from a center vertex to an inner ring
 * at 98% radius and height 0.02, and six quads join that ring down to an outer ring at height 0.
 */
using System;
using Godot;
using Godot.Collections;
using Array = Godot.Collections.Array;


public static class HexMeshBuilder
{
    public static ArrayMesh CreateFlatHexMesh()
    {
        // Hex lying on XZ plane, centered at origin

        var verts = new Vector3[19];
        var uvs = new Vector2[19];
        var normals = new Vector3[19];

        // Center
        verts[0] = new Vector3(0f, 0.02f, 0f);
        uvs[0] = new Vector2(0.5f, 0.5f);
        normals[0] = Vector3.Up;

        float radius = 1.0f;

        for (int i = 0; i < 18; i++)
        {
            // Angles run -30, 30, 90 and so on in degrees, so corners point along Z. Since 60
            // times 6 is 360, i, i+6 and i+12 share one corner direction; i=0 gives x=0.866,
            // z=-0.5.
            var angle = Mathf.DegToRad(60f * i - 30f);

            var x = radius * Mathf.Cos(angle);
            var z = radius * Mathf.Sin(angle);
            float innerMult = i < 12 ? 1.0f : 0.98f;
            float height = i < 12 ? 0.0f : 0.02f;
            verts[i + 1] = new Vector3(x * innerMult, height, z * innerMult);
            // Top-ring UVs map the hex onto the unit square from the unscaled x and z, so they
            // match the center's (0.5, 0.5); i=12 gives (0.933, 0.25).
            if (i < 6)
                uvs[i + 1] = new Vector2(i % 6, 0.5f);
            else if (i >= 12)
                uvs[i + 1] = new Vector2(x * 0.5f + 0.5f, z * 0.5f + 0.5f);
            else
                uvs[i + 1] = new Vector2(i % 6, 0.52f);
            // Rim normals lean outward along the corner direction so the bevel shades toward its
            // side.
            if (i < 6)
                normals[i + 1] = Vector3.Up;
            else if (i >= 12)
                normals[i + 1] = new Vector3(x, innerMult, z).Normalized();
            else
                normals[i + 1] = new Vector3(x, 0.75f, z).Normalized();
        }

        // Triangles: 6 fans from center
        var indices = new int[6 * 3 + 6 * 3 * 2];
        // There are 54 indices: 18 for the top fan plus 36 for six rim quads of two triangles
        // each.
        int tri = 0;
        for (int i = 0; i < 6; i++)
        {
            int a = i + 1;
            // The modulo wraps corner 6 back to corner 1, so the last triangle closes the ring.
            int b = ((i + 1) % 6) + 1;

            indices[tri++] = 0;
            indices[tri++] = a + 12;
            indices[tri++] = b + 12;
        }

        for (int i = 0; i < 6; i++) {
            int a = i + 7;
            int b = ((i + 1) % 6) + 7;

            // Each quad joins outer corners a and b (7 to 12) to the inner raised corners b+6 and
            // a+6 (13 to 18), split along the a to b+6 diagonal.
            indices[tri++] = a;
            indices[tri++] = b;
            indices[tri++] = b + 6;

            indices[tri++] = a;
            indices[tri++] = b + 6;
            indices[tri++] = a + 6;
        }

        var arrays = new Array();
        // Godot expects the surface array sized to ArrayType.Max, with unused slots left null.
        arrays.Resize((int)Mesh.ArrayType.Max);

        arrays[(int)Mesh.ArrayType.Vertex] = verts;
        arrays[(int)Mesh.ArrayType.TexUV] = uvs;
        arrays[(int)Mesh.ArrayType.Normal] = normals;
        arrays[(int)Mesh.ArrayType.Index] = indices;
        
        var mesh = new ArrayMesh();
        mesh.AddSurfaceFromArrays(
            Mesh.PrimitiveType.Triangles,
            arrays
        );

        return mesh;
    }
}
