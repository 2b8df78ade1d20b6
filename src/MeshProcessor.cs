using System.Collections.Generic;
using UnityEngine;

public static class MeshProcessor
{
    /// <summary>
    /// Copies the mesh with each normal replaced by the normalised sum of the normals of every
    /// vertex at the same position, so hard edges stay closed when the outline is pushed out.
    /// </summary>
    public static Mesh processForOutlineMesh(Mesh mesh)
    {
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Dictionary<Vector3, Vector3> sums = new Dictionary<Vector3, Vector3>();
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 sum;
            sums.TryGetValue(vertices[i], out sum);
            sums[vertices[i]] = sum + normals[i];
        }
        Vector3[] averaged = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            averaged[i] = sums[vertices[i]].normalized;
        }
        Mesh result = new Mesh();
        result.name = mesh.name + " outline";
        result.vertices = vertices;
        result.triangles = mesh.triangles;
        result.normals = averaged;
        return result;
    }
}
