/*
 * Holds a drawing scale and colours for mesh normals and tangents, plus a cached mesh filter.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class SgtDebugMesh : MonoBehaviour
{
	public float DrawScale = 1.0f;

	public Color NormalsColor = Color.red;

	public Color TangentsColor = Color.green;

	private MeshFilter meshFilter;
}
