/*
 * Makes a repeating electric spark: after each random pause it brightens a point light, bursts
 * particles and plays a sound, then dims the light again. Particle system, light and audio source
 * must be on this object.
 */
using System;
using System.Collections;
using UnityEngine;

public class ElectricSparkController : MonoBehaviour
{
	private void Start()
	{
		this.particles = base.GetComponent<ParticleSystem>();
		this.pointLight = base.GetComponent<Light>();
		this.audioSource = base.GetComponent<AudioSource>();
		base.StartCoroutine(this.SparkOn());
	}

	/// <summary>
	/// Runs for the object's lifetime, starting a new flash every waitTime.x to waitTime.y seconds
	/// without waiting for the previous flash to end.
	/// </summary>
	private IEnumerator SparkOn()
	{
		for (;;)
		{
			yield return new WaitForSeconds(UnityEngine.Random.Range(this.waitTime.x, this.waitTime.y));
			base.StartCoroutine(this.PointLightOnOff());
		}
	}

	private IEnumerator PointLightOnOff()
	{
		float lerper = 0f;
		while (lerper != 1f)
		{
			// Clamp01 makes lerper land exactly on 1, so the inequality loop ends; with
			// lightChangeSpeed 5 the ramp takes about 0.2 seconds.
			lerper = Mathf.Clamp01(lerper + this.lightChangeSpeed * Time.deltaTime);
			this.pointLight.intensity = Mathf.Lerp(this.lightIntensMaxMin.x, this.lightIntensMaxMin.y, lerper);
			yield return new WaitForEndOfFrame();
		}
		this.particles.Clear();
		// The integer Range excludes its upper bound, so 25 to 49 particles are emitted.
		this.particles.Emit(UnityEngine.Random.Range(25, 50));
		this.audioSource.PlayWithLog();
		yield return new WaitForSeconds(this.lightWaitTime);
		// Dims back from lightIntensMaxMin.y toward .x, again relying on the clamp to reach
		// exactly 0.
		while (lerper != 0f)
		{
			lerper = Mathf.Clamp01(lerper - this.lightChangeSpeed * Time.deltaTime);
			this.pointLight.intensity = Mathf.Lerp(this.lightIntensMaxMin.x, this.lightIntensMaxMin.y, lerper);
			yield return new WaitForEndOfFrame();
		}
		yield break;
	}

	public Vector2 waitTime;

	public Vector2 lightIntensMaxMin;

	public float lightWaitTime;

	public float lightChangeSpeed = 5f;

	private ParticleSystem particles;

	private Light pointLight;

	private AudioSource audioSource;
}
