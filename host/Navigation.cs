// The walkable ground of the tiles, as the navigation bake sees it: each tile template holds a flat mesh over its
// whole area, and its NavMeshSourceTag lists it (the list that the editor fills in OnValidate). The player's
// LocalNavMeshBuilder bakes the tags of the tiles around it.
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class Navigation
    {
        public static void Surface(GameObject tile)
        {
            var ground = new GameObject("NavSurface", typeof(MeshFilter));
            ground.transform.SetParent(tile.transform, false);
            MeshFilter filter = ground.GetComponent<MeshFilter>();
            filter.sharedMesh = new Mesh { name = "TileGround", bounds = new Bounds(Vector3.zero, new Vector3(TileTemplate.size, 0f, TileTemplate.size)) };
            Set(tile.AddComponent<NavMeshSourceTag>(), "m_MyMeshes", new[] { filter });
        }
    }
}
