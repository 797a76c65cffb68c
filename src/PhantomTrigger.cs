/*
 * Collects the AIPhantom components found on or above any collider within m_Radius of this object,
 * and draws that radius as a wire sphere in the editor when the object is selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhantomTrigger : MonoBehaviour
{
	[SerializeField]
	private float m_Radius = 1f;

	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(base.transform.position, m_Radius);
	}

	public List<AIPhantom> GetPhantoms()
	{
		List<AIPhantom> list = new List<AIPhantom>();
		Collider[] array = Physics.OverlapSphere(base.transform.position, m_Radius);
		foreach (Collider collider in array)
		{
			// Parents are searched too, so colliders on child objects count; a phantom with
			// several colliders in range is added once per collider.
			AIPhantom aiPhantom = collider.GetComponentInParent<AIPhantom>();
			if (aiPhantom != null)
			{
				list.Add(aiPhantom);
			}
		}
		return list;
	}
}
