using System.IO;
using UnityEngine;

/// <summary>
/// Reads the downloaded mesh files (Meshs/*.bytes). The layout, little-endian:
/// int vertexCount, int indexCount, then the vertices (3 floats each) and the triangle indices (int each).
/// </summary>
public static class MeshSerializer
{
    public static Mesh ReadMesh(byte[] bytes, bool recalculateBounds)
    {
        // Eight bytes hold the two counts of the header, so null or shorter input gives null.
        if (bytes == null || bytes.Length < 8)
        {
            return null;
        }
        using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
        {
            int vertexCount = reader.ReadInt32();
            int indexCount = reader.ReadInt32();

            Mesh mesh = new Mesh();
            // The 16-bit default index format holds at most 65535 vertices, so the wider format is
            // set before vertices are assigned.
            if (vertexCount > 65535)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            Vector3[] vertices = new Vector3[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            // Vertices go in before triangles, which Unity checks against the vertex count.
            mesh.vertices = vertices;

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
