/*
 * Holds inspector-assigned arm and palm objects, exposing only the palms.
 */
using UnityEngine;

public class EquipmentHelper : MonoBehaviour
{
	[SerializeField]
	private GameObject arm1;

	[SerializeField]
	private GameObject arm2;

	[SerializeField]
	private GameObject palm1;

	[SerializeField]
	private GameObject palm2;

	public GameObject Palm1 => palm1;

	public GameObject Palm2 => palm2;

	public void DestroyHelper()
	{
		// Destroys just this component; the GameObject and its arm and palm objects remain.
		Object.Destroy(this);
	}
}
