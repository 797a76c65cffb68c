/*
 * On each physics step, pulls this rigidbody toward every enabled gravity source other than
 * itself, with a strength of both masses multiplied over squared distance.
 */
using UnityEngine;

[AddComponentMenu("Space Graphics Toolkit/SGT Gravity Receiver")]
[RequireComponent(typeof(Rigidbody))]
[ExecuteInEditMode]
public class SgtGravityReceiver : MonoBehaviour
{
	private Rigidbody thisRigidbody;

	protected virtual void FixedUpdate()
	{
		if (thisRigidbody == null)
		{
			thisRigidbody = GetComponent<Rigidbody>();
		}

		// Walks the shared registry that SgtGravitySource fills in OnEnable.
		for (var i = SgtGravitySource.AllGravitySources.Count - 1; i >= 0; i--)
		{
			var source = SgtGravitySource.AllGravitySources[i];

			if (source.transform != transform)
			{
				// For example, masses 2 and 100 at distance 10 give 200 / 100 = 2, which is then
				// scaled by the step time.
				var gravity = thisRigidbody.mass * source.Mass;
				var diff    = source.transform.position - transform.position;
				var sqrDist = diff.sqrMagnitude;

				// A source at exactly this position is skipped, because its direction is undefined
				// and the division would be by zero.
				if (sqrDist > 0.0f)
				{
					var force = gravity / sqrDist;

					thisRigidbody.AddForce(diff.normalized * force * Time.fixedDeltaTime, ForceMode.Acceleration);
				}
			}
		}
	}
}
