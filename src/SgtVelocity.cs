/*
 * Keeps Velocity and the rigidbody in two-way sync. An edit to the field is pushed to the body;
 * otherwise the body's velocity is read back into the field.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SgtVelocity : MonoBehaviour
{
	public Vector3 Velocity;

	[SerializeField][HideInInspector]
	private Vector3 expectedVelocity;

	private Rigidbody thisRigidbody;

	protected virtual void OnEnable()
	{
		// On enable the field is pushed without comparison, so the body starts with that value.
		UpdateVelocity(true);
	}

	protected virtual void Update()
	{
		UpdateVelocity();
	}

	protected virtual void FixedUpdate()
	{
		UpdateVelocity();
	}

	private void UpdateVelocity(bool forceSet = false)
	{
		if (thisRigidbody == null)
		{
			thisRigidbody = GetComponent<Rigidbody>();
		}

		if (Velocity != expectedVelocity || forceSet)
		{
			expectedVelocity = Velocity;

			thisRigidbody.velocity = expectedVelocity;
		}
		else
		{
			expectedVelocity = Velocity = thisRigidbody.velocity;
		}
	}
}
