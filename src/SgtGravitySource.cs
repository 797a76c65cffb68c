/*
 * Keeps every enabled source in a static list that receivers scan, and copies an attached
 * rigidbody's mass into Mass each frame.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[AddComponentMenu("Space Graphics Toolkit/SGT Gravity Source")]	
public class SgtGravitySource : MonoBehaviour
{
	public float Mass = 100.0f;

	public static List<SgtGravitySource> AllGravitySources = new List<SgtGravitySource>();

	private Rigidbody thisRigidbody;

	protected virtual void OnEnable()
	{
		AllGravitySources.Add(this);
	}

	protected virtual void OnDisable()
	{
		AllGravitySources.Remove(this);
	}

	protected virtual void Update()
	{
		if (thisRigidbody == null)
		{
			thisRigidbody = GetComponent<Rigidbody>();
		}

		// Without a rigidbody, the Mass value set in the inspector is kept.
		if (thisRigidbody != null)
		{
			Mass = thisRigidbody.mass;
		}
	}
}
