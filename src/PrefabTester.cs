/*
 * On each pointer press, spawns a copy of the prefab at the configured position with scale reset
 * to one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PrefabTester : MonoBehaviour, IPointerDownHandler
{
	[SerializeField]
	Vector3 position = Vector3.zero;

	[SerializeField]
	private GameObject prefab;

	public void OnPointerDown( PointerEventData eventData )
	{
		var go = Instantiate( prefab, position, Quaternion.identity ) as GameObject;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = position;
	}
}
