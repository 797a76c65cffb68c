/*
 * Each frame, translates the object by Speed per second along its own local axes.
 */
using UnityEngine;

[AddComponentMenu("Space Graphics Toolkit/SGT Move")]
public class SgtMove : MonoBehaviour
{
	public Vector3 Speed = Vector3.forward;

	protected virtual void Update()
	{
		transform.Translate(Speed * Time.deltaTime);
	}
}
