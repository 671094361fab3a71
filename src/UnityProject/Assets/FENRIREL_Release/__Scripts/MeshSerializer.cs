using System.IO;
using UnityEngine;

/// <summary>
/// Reads the downloaded mesh files (Meshs/*.bytes). The layout, little-endian:
/// int vertexCount, int indexCount, byte flags (1 normals, 2 uv, 4 colours),
/// then the vertices (3 floats each), the normals (3), the uvs (2), the colours (4, RGBA) and the triangle indices (int each).
/// </summary>
public static class MeshSerializer
{
    const byte HasNormals = 1;
    const byte HasUV = 2;
    const byte HasColors = 4;

    public static Mesh ReadMesh(byte[] bytes, bool recalculateBounds)
    {
        if (bytes == null || bytes.Length < 9)
        {
            return null;
        }
        using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
        {
            int vertexCount = reader.ReadInt32();
            int indexCount = reader.ReadInt32();
            byte flags = reader.ReadByte();

            Mesh mesh = new Mesh();
            Vector3[] vertices = new Vector3[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            mesh.vertices = vertices;

            if ((flags & HasNormals) != 0)
            {
                Vector3[] normals = new Vector3[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                }
                mesh.normals = normals;
            }
            if ((flags & HasUV) != 0)
            {
                Vector2[] uv = new Vector2[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    uv[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                }
                mesh.uv = uv;
            }
            if ((flags & HasColors) != 0)
            {
                Color[] colors = new Color[vertexCount];
                for (int i = 0; i < vertexCount; i++)
                {
                    colors[i] = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                }
                mesh.colors = colors;
            }

            int[] triangles = new int[indexCount];
            for (int i = 0; i < indexCount; i++)
            {
                triangles[i] = reader.ReadInt32();
            }
            mesh.triangles = triangles;

            if (recalculateBounds)
            {
                mesh.RecalculateBounds();
            }
            return mesh;
        }
    }
}
