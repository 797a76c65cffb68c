/*
 * Pairs the GameObject a projectile hit with the world point of the hit.
 */
using UnityEngine;

public struct ProjectileHitInfo
{
	public GameObject HitReciever;

	public Vector3 HitPoint;
}
