/*
 * A camera that renders only the Player and PlayerOverview layers over a skybox. It switches the
 * first Light found under its parent on just for its own render, between OnPreCull and
 * OnPostRender, and off again afterward.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PlayerEquipmentCamera : MonoBehaviour
{
	Camera m_camera;
	Light m_directionalLightReference;

	void Awake()
	{
		m_camera = GetComponent<Camera>();

		// setup light
		m_directionalLightReference = transform.parent.GetComponentInChildren<Light>();
		if (m_directionalLightReference == null)
		{
			Debug.LogError("Directional light not found, add direction light to " + transform.parent.gameObject.name + " object");
			this.enabled = false;
		}
	}

	void OnValidate()
	{
		Camera cam = GetComponent<Camera>();
		cam.clearFlags = CameraClearFlags.Skybox;
		cam.cullingMask = 1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("PlayerOverview");
	}

	void OnEnable()
	{
		m_directionalLightReference.enabled = false;
	}

	void OnPreCull()
	{
		m_directionalLightReference.enabled = true;
	}

	void OnPostRender()
	{
		m_directionalLightReference.enabled = false;
	}
}
