/*
 * SetIntact and SetBroken switch which transformer object is active, showing one and hiding the
 * other.
 */
using System;
using UnityEngine;

[Serializable]
public class VaporTransformatorObject : MonoBehaviour
{
	public GameObject TransformatorIntact;
	public GameObject TransformatorBroken;
	public ParticleSystem ElectricityParticles;
	public ParticleSystem ExplosionParticles;

	public void SetIntact()
	{
		TransformatorIntact.SetActive(true);
		TransformatorBroken.SetActive(false);
	}

	public void SetBroken()
	{
		TransformatorIntact.SetActive(false);
		TransformatorBroken.SetActive(true);
	}
}
