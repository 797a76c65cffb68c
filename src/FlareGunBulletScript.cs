/*
 * Drives a fired flare. It stops rising at height 30, its light range grows, and its intensity
 * flickers and fades once it is up there. The object removes itself after about 10 seconds.
 */
using System;
using NetObjects;
using Transport;
using UnityEngine;

public class FlareGunBulletScript : NetBehaviourWithoutData
{
	private float intensityFloat = 1f;

	private Light flarelight;

	private float point;

	private float countdown;

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		flarelight = GetComponentInChildren<Light>();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		if (transform.position.y > 30f)
		{
			GetComponent<Rigidbody>().velocity = Vector3.zero;
		}
		if (flarelight.range < 80f)
		{
			point = UnityEngine.Time.deltaTime;
			// The range grows by 25 per second, so from 0 it reaches 80 in 3.2 seconds; the last
			// step can go past 80.
			flarelight.range += point * 25f;
		}
		if (transform.position.y > 30f)
		{
			// Intensity falls by 0.1 per second while the flare hovers.
			intensityFloat -= UnityEngine.Time.deltaTime / 10f;
			flarelight.intensity = UnityEngine.Random.Range(intensityFloat, intensityFloat + 0.1f);
		}
		else
		{
			flarelight.intensity = UnityEngine.Random.Range(intensityFloat, intensityFloat + 0.1f);
		}
		if (countdown > 10f)
		{
			Identity.Remove();
		}
		countdown += UnityEngine.Time.deltaTime;
	}
}
