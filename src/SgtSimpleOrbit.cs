/*
 * Moves the object along an ellipse in the local XZ plane around Center, advancing Angle each
 * frame, in edit mode too.
 */
using UnityEngine;

[AddComponentMenu("Space Graphics Toolkit/SGT Simple Orbit")]
[ExecuteInEditMode]
public class SgtSimpleOrbit : MonoBehaviour
{
	[Range(0.0f, 1.0f)]
	public float Oblateness;

	public float Radius = 1.0f;

	public float DegreesPerSecond = 10.0f;

	public Vector3 Center;

	public float Angle;

	protected virtual void Update()
	{
		Angle += DegreesPerSecond * Time.deltaTime;

		var majorRadius = Radius;
		// For example, Oblateness 0.5 with Radius 2 gives a minor radius of 1 along z, against 2
		// along x.
		var minorRadius = Radius * (1.0f - Oblateness);
		var position    = Center;

		position.x += Mathf.Sin(Angle * Mathf.Deg2Rad) * majorRadius;
		position.z += Mathf.Cos(Angle * Mathf.Deg2Rad) * minorRadius;

		SgtHelper.SetLocalPosition(transform, position);
	}
}
