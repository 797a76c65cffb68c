/*
 * Controls a lamp's light, shaft renderer and particles. Start sets their initial on or off state
 * from alwaysLighting and records the light's configured intensity. LightOn then either turns
 * everything on at once or runs a flickering fade-in coroutine.
 */
using System.Collections;
using UnityEngine;

public class StreetLamp : MonoBehaviour
{
	public bool alwaysLighting;

	public Light light;

	public MeshRenderer shaft;

	public ParticleSystem parts;

	/// <summary>
	/// The intensity the light had at Start, which the instant path of LightOn restores.
	/// </summary>
	private float finalIntensity = 1f;

	/// <summary>
	/// Becomes true as soon as the fade-in starts, before it finishes.
	/// </summary>
	public bool IsLighted
	{
		get
		{
			return light.enabled;
		}
	}

	private void Start()
	{
		finalIntensity = light.intensity;
		if (alwaysLighting)
		{
			light.enabled = true;
			shaft.enabled = true;
			ParticleSystem.MainModule main = parts.main;
			main.loop = true;
			main.playOnAwake = true;
			parts.Play();
		}
		else
		{
			light.enabled = false;
			shaft.enabled = false;
			ParticleSystem.MainModule main2 = parts.main;
			main2.loop = true;
			main2.playOnAwake = false;
			parts.Stop();
		}
	}

	public void LightOn(bool routine = true)
	{
		if (routine)
		{
			StartCoroutine(Light());
			return;
		}
		light.enabled = true;
		light.intensity = finalIntensity;
		shaft.enabled = true;
		ParticleSystem.MainModule main = parts.main;
		main.loop = true;
		main.playOnAwake = true;
		main.prewarm = true;
		parts.Play();
	}

	/// <summary>
	/// Raises the intensity by 0.15 every 0.1 s, from 0 up to the intensity the light had when the
	/// coroutine was called, and blacks out for about half the steps. For example, a maximum of 1
	/// gives steps 0, 0.15, and so on up to 0.9, which takes about 0.7 s and ends at 0.9. The
	/// particles start only after the loop ends.
	/// </summary>
	private IEnumerator Light()
	{
		light.enabled = true;
		float maxIntensity = light.intensity;
		float intensity = 0f;
		while (intensity <= maxIntensity)
		{
			light.intensity = intensity;
			shaft.enabled = true;
			yield return new WaitForSeconds(0.05f);
			if (Random.Range(1, 100) >= 50f)
			{
				light.intensity = 0f;
				shaft.enabled = false;
			}
			yield return new WaitForSeconds(0.05f);
			shaft.enabled = true;
			light.intensity = intensity;
			intensity += 0.15f;
		}
		ParticleSystem.MainModule main = parts.main;
		main.loop = true;
		main.playOnAwake = true;
		parts.Play();
	}
}
