/*
 * Destroys this particle object three seconds after each time it is enabled.
 */
using UnityEngine;

public class KillWaterParticle : MonoBehaviour
{
	private void OnEnable()
	{
		Object.Destroy(base.gameObject, 3f);
	}
}
