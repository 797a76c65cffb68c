/*
 * Puts this object's renderer at sorting order 1000 when it wakes and each time it is enabled.
 */
using UnityEngine;

public class MeshSortingOrder : MonoBehaviour
{
	private void Awake()
	{
		GetComponent<Renderer>().sortingOrder = 1000;
	}

	private void OnEnable()
	{
		GetComponent<Renderer>().sortingOrder = 1000;
	}
}
