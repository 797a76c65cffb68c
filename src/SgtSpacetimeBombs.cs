/*
 * When the Jump button is pressed, spawns bomb prefab copies at random local XZ positions within
 * five units and hands each one the shared spacetime.
 */
using UnityEngine;

[AddComponentMenu("Space Graphics Toolkit/SGT Spacetime Bombs")]
public class SgtSpacetimeBombs : MonoBehaviour
{
	public GameObject BombPrefab;

	public SgtSpacetime Spacetime;

	public void SpawnBomb()
	{
		if (BombPrefab != null && Spacetime != null)
		{
			// The prefab needs an SgtSpacetimeBomb component for the assignments below to work.
			var bomb  = SgtHelper.CloneGameObject(BombPrefab, transform, false).GetComponent<SgtSpacetimeBomb>();
			var x     = Random.Range(-5.0f, 5.0f);
			var z     = Random.Range(-5.0f, 5.0f);
			var point = new Vector3(x, 0.0f, z);

			bomb.Spacetime = Spacetime;
			bomb.transform.localPosition = point;
		}
	}

	protected virtual void Update()
	{
		if (Input.GetButtonDown("Jump"))
		{
			SpawnBomb();
		}
	}
}
