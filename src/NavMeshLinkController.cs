/*
 * Registers each child NavMeshLink's data with the navigation system while enabled and removes
 * those instances when disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class NavMeshLinkController : MonoBehaviour
{
	NavMeshLink[] m_Links;
	NavMeshLink[] Links
	{
		get
		{
			if (m_Links == null)
			{
				m_Links = GetComponentsInChildren<NavMeshLink>();
			}
			return m_Links;
		}
	}

	void OnEnable()
	{
		StartCoroutine(Init());
	}
	
	IEnumerator Init()
	{
		// Waits one frame before adding links; the count check skips adding them twice when
		// instances are already registered.
		yield return null;

		if (m_Instances.Count > 0)
			yield break;

		foreach (var link in Links)
		{
			// Each link is placed using this object's position and rotation at that frame.
			m_Instances.Add(NavMesh.AddLink(link.GetData(), transform.position, transform.rotation));
		}
	}

	void OnDisable()
	{
		foreach (var instance in m_Instances)
		{
			NavMesh.RemoveLink(instance);
		}
		m_Instances.Clear();
	}

	List<NavMeshLinkInstance> m_Instances = new List<NavMeshLinkInstance>();
}
