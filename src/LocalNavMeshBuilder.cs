/*
 * Keeps a runtime navigation mesh on the authority. OnInit copies agent type 0's build settings
 * with tile size 64 and voxel size 0.2 overrides, registers new empty NavMesh data and builds it
 * once synchronously. Each OnUpdate then starts another asynchronous rebuild from
 * NavMeshSourceTag's shared sources once the previous one has finished. OnUninit removes the
 * registered data.
 */
using NetObjects;
using UnityEngine;
using UnityEngine.AI;

[DefaultExecutionOrder(-102)]
public class LocalNavMeshBuilder : NetBehaviourWithoutData
{
	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);

        if (hasAuthority)
        {
            m_BuildSettings = NavMesh.GetSettingsByID(0);
            m_BuildSettings.overrideTileSize = true;
            m_BuildSettings.tileSize = 64;
            m_BuildSettings.overrideVoxelSize = true;
            m_BuildSettings.voxelSize = 0.2f;
            m_NavMesh = new NavMeshData();
            m_Instance = NavMesh.AddNavMeshData(m_NavMesh);
            UpdateNavMesh(false);
        }
	}

	void UpdateNavMesh(bool asyncUpdate = false)
	{
		// Rebuilds cover only a 1000-unit cube centred on this object.
		Bounds bounds = new Bounds(transform.position, new Vector3(1000, 1000, 1000));
		if (asyncUpdate)
			m_Operation = NavMeshSourceTag.BuildUpdateAsync(m_NavMesh, m_BuildSettings, bounds);
		else
			NavMeshSourceTag.BuildUpdate(m_NavMesh, m_BuildSettings, bounds);
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

        if (HasAuthority)
        {
            // A null operation also covers BuildUpdateAsync returning null when nothing changed,
            // so polling tries again on the next update.
            if (m_Operation == null || m_Operation.isDone)
            {
                UpdateNavMesh(true);
            }
        }
	}

	public override void OnUninit()
	{
		base.OnUninit();
		if (m_Instance.valid)
			m_Instance.Remove();
	}

    NavMeshData m_NavMesh;
    AsyncOperation m_Operation;
    NavMeshDataInstance m_Instance;
    NavMeshBuildSettings m_BuildSettings;
}
