/*
 * Collects mesh build sources for a runtime navigation mesh in static collections shared by every
 * instance. On init each tag turns its stored mesh filters into world-space sources and adds them
 * to the shared set. Destroying a tag removes them, and both changes raise a shared dirty flag.
 * The static build methods copy the shared set into a list and rebuild only when that flag is set,
 * clearing it first.
 */
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using UnityEngine;
using UnityEngine.AI;

[DefaultExecutionOrder(-200)]
public class NavMeshSourceTag : NetBehaviourWithoutData
{
	public static bool m_NeedsUpdate = false;
	public static HashSet<NavMeshBuildSource> m_Sources = new HashSet<NavMeshBuildSource>();
	public static List<NavMeshBuildSource> m_SourceCache = new List<NavMeshBuildSource>();

	[SerializeField, HideInInspector]
	MeshFilter[] m_MyMeshes;

	List<NavMeshBuildSource> m_MySources;
	bool Enabled { get { return m_MySources != null; } }

    public override string DebugInfo
    {
        get { return base.DebugInfo + "\nEnabled: " + Enabled.ToString(); }
    }

	void Enable()
	{
		if (!Enabled)
		{
			m_MySources = new List<NavMeshBuildSource>(m_MyMeshes.Length);
			foreach (var mf in m_MyMeshes)
			{
				var m = mf.sharedMesh;
				// Filters without a mesh are skipped, so the list can hold fewer sources than
				// there are filters.
				if (m == null) continue;

				var source = new NavMeshBuildSource() {
					shape = NavMeshBuildSourceShape.Mesh,
					sourceObject = m,
					transform = mf.transform.localToWorldMatrix,
					area = 0 };

				m_MySources.Add(source);
				m_Sources.Add(source);
				m_NeedsUpdate = true;
			}
		}
	}

	void Disable()
	{
		if (Enabled)
		{
			foreach (var s in m_MySources)
			{
				m_Sources.Remove(s);
			}
			m_MySources = null;
            m_NeedsUpdate = true;
		}
    }

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);

		Enable();
    }

    void OnDestroy()
    {
    	Disable();
    }

    void OnValidate()
    {
		// Editor callback that stores child filters outside the Ignore Raycast layer; the field is
		// serialized so the list is available at runtime.
		m_MyMeshes = GetComponentsInChildren<MeshFilter>().Where(m => m.gameObject.layer != LayerMask.NameToLayer("Ignore Raycast")).ToArray();
	}


	public static void BuildUpdate(NavMeshData navmesh, NavMeshBuildSettings settings, Bounds bounds)
	{
		if (m_NeedsUpdate)
		{
			m_SourceCache.Clear();
			foreach (var source in m_Sources)
			{
				m_SourceCache.Add(source);
			}
            m_NeedsUpdate = false;
			NavMeshBuilder.UpdateNavMeshData(navmesh, settings, m_SourceCache, bounds);
		}
	}

	public static AsyncOperation BuildUpdateAsync(NavMeshData navmesh, NavMeshBuildSettings settings, Bounds bounds)
	{
		if (m_NeedsUpdate)
		{
			m_SourceCache.Clear();
			foreach (var source in m_Sources)
			{
				m_SourceCache.Add(source);
			}
            m_NeedsUpdate = false;
			return NavMeshBuilder.UpdateNavMeshDataAsync(navmesh, settings, m_SourceCache, bounds);
		}
		// A null result means no rebuild was started.
		return null;
	}
}
