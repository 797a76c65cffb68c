using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds procedural meshes from vertex and triangle lists.
/// </summary>
public class MeshBuilder
{
    public readonly List<Vector3> Vertices = new List<Vector3>();
    public readonly List<int> Triangles = new List<int>();

    /// <summary>
    /// A tube along +Z of the given radius and length, with radialSegments sides and
    /// heightSegments rings; bendAngle (degrees) curves it in the YZ plane over its length.
    /// </summary>
    public Mesh CurveCylinder(MeshBuilder builder, float radius, float length, float bendAngle, int radialSegments, int heightSegments)
    {
        builder.Vertices.Clear();
        builder.Triangles.Clear();

        for (int ring = 0; ring <= heightSegments; ring++)
        {
            float t = (float)ring / heightSegments;
            Quaternion bend = Quaternion.AngleAxis(-bendAngle * t, Vector3.right);
            Vector3 centre = bend * new Vector3(0f, 0f, length * t);
            for (int side = 0; side <= radialSegments; side++)
            {
                float angle = Mathf.PI * 2f * side / radialSegments;
                builder.Vertices.Add(centre + bend * new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
                if (ring > 0 && side > 0)
                {
                    int current = builder.Vertices.Count - 1;
                    int below = current - (radialSegments + 1);
                    builder.Triangles.AddRange(new[] { below - 1, current, below, below - 1, current - 1, current });
                }
            }
        }

        Vector3 min = builder.Vertices[0];
        Vector3 max = builder.Vertices[0];
        foreach (Vector3 vertex in builder.Vertices)
        {
            min = new Vector3(Mathf.Min(min.x, vertex.x), Mathf.Min(min.y, vertex.y), Mathf.Min(min.z, vertex.z));
            max = new Vector3(Mathf.Max(max.x, vertex.x), Mathf.Max(max.y, vertex.y), Mathf.Max(max.z, vertex.z));
        }
        return new Mesh { bounds = new Bounds((min + max) * 0.5f, max - min) };
    }
}
