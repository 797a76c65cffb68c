/*
 * Switches two groups of bunker lights, emergency and simple, on and off. Start records each
 * Light's range and intensity. The Turn methods then either restore that intensity or set it to
 * zero, and they change the emission colour of matching lamp materials on the prefab objects.
 * Start must run before either Turn method, because the saved arrays are created there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BunkerLightController : MonoBehaviour
{
	private struct LightProperty
	{
		public float Range;

		public float Intensity;

		public Light Light;
	}

	/// <summary>
	/// Components above 1 make this an HDR emission colour, so the lamp material glows brighter
	/// than plain white.
	/// </summary>
	private static readonly Color m_EmergencyColor = new Color(12f, 10.72f, 0.44f);

	private static readonly Color m_SimpleColor = new Color(0.7f, 0.98f, 2f);

	[SerializeField]
	private List<GameObject> m_EmergencyLights;

	[SerializeField]
	private List<GameObject> m_SimplePointLights;

	[SerializeField]
	private List<GameObject> m_SimpleSpotLights;

	[SerializeField]
	private List<GameObject> m_EmergencyPrefabs;

	[SerializeField]
	private List<GameObject> m_SimplePrefabs;

	private LightProperty[] m_EmergencyLightsP;

	private LightProperty[] m_SimplePointLightsP;

	private LightProperty[] m_SimpleSpotLightsP;

	private void Start()
	{
		m_EmergencyLightsP = SaveLightProperties(m_EmergencyLights);
		m_SimplePointLightsP = SaveLightProperties(m_SimplePointLights);
		m_SimpleSpotLightsP = SaveLightProperties(m_SimpleSpotLights);
	}

	private LightProperty[] SaveLightProperties(List<GameObject> lights)
	{
		// Objects without a Light component are dropped, so the saved array can be shorter than
		// the serialized list.
		IEnumerable<Light> source = from l in lights.Select((GameObject g) => g.GetComponent<Light>())
			where l != null
			select l;
		return (from l in source
			select new LightProperty
			{
				// Range is captured here, but TurnTheLights restores only Intensity.
				Range = l.range,
				Intensity = l.intensity,
				Light = l
			}).ToArray();
	}

	public void TurnEmergency(bool p_On)
	{
		TurnTheLights(m_EmergencyLightsP, p_On);
		foreach (GameObject m_EmergencyPrefab in m_EmergencyPrefabs)
		{
			ChangeEmission(m_EmergencyPrefab, p_On ? m_EmergencyColor : Color.black);
		}
	}

	public void TurnSimple(bool p_On)
	{
		TurnTheLights(m_SimplePointLightsP, p_On);
		TurnTheLights(m_SimpleSpotLightsP, p_On);
		foreach (GameObject m_SimplePrefab in m_SimplePrefabs)
		{
			ChangeEmission(m_SimplePrefab, p_On ? m_SimpleColor : Color.black);
		}
	}

	private void ChangeEmission(GameObject p_Light, Color p_Color)
	{
		Material[] materials = p_Light.GetComponent<Renderer>().materials;
		for (int i = 0; i < materials.Length; i++)
		{
			// Renderer.materials returns per-renderer instances whose names end in " (Instance)".
			// That suffix is removed before comparing with the asset names.
			string text = materials[i].name.Replace(" (Instance)", "");
			if ((text.Equals("EmergencyLampLightOn") || text.Equals("LampLight")) && materials[i].HasProperty("_EmissionColor"))
			{
				// Black turns the glow off; materials with any other name keep their emission.
				materials[i].SetColor("_EmissionColor", p_Color);
			}
		}
	}

	/// <summary>
	/// On restores the intensity saved at Start and off sets it to 0.
	/// </summary>
	private void TurnTheLights(LightProperty[] p_LightProperties, bool p_On)
	{
		LightProperty[] array = p_LightProperties;
		for (int i = 0; i < array.Length; i++)
		{
			LightProperty lightProperty = array[i];
			if (lightProperty.Light != null)
			{
				lightProperty.Light.intensity = (p_On ? lightProperty.Intensity : 0f);
			}
		}
	}
}
