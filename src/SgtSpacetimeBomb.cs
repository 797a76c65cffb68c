/*
 * Drives a spacetime well's radius from a shrinking value. The well is registered with the
 * spacetime on start and removed when the object is destroyed.
 */
using UnityEngine;

[AddComponentMenu("Space Graphics Toolkit/SGT Spacetime Bomb")]
public class SgtSpacetimeBomb : MonoBehaviour
{
	public SgtSpacetime Spacetime;

	public SgtSpacetimeWell Well;

	public float Radius;

	public float ShrinkSpeed;

	protected virtual void Update()
	{
		if (Well != null)
		{
			Well.Radius = Radius;
		}

		// The well receives the radius before it shrinks, so it trails by one frame. At zero or
		// below, the object is destroyed.
		Radius -= ShrinkSpeed * Time.deltaTime;

		if (Radius <= 0.0f)
		{
			SgtHelper.Destroy(gameObject);
		}
	}

	protected virtual void Start()
	{
		if (Well != null && Spacetime != null && Spacetime.Wells.Contains(Well) == false)
		{
			Spacetime.Wells.Add(Well);
		}
	}

	protected virtual void OnDestroy()
	{
		if (Well != null && Spacetime != null)
		{
			Spacetime.Wells.Remove(Well);
		}
	}
}
