/*
 * Moves the object along its own forward and right axes from the vertical and horizontal input
 * axes, easing toward an accumulated target position.
 */
using UnityEngine;

[AddComponentMenu("Space Graphics Toolkit/SGT Keyboard Move")]
public class SgtKeyboardMove : MonoBehaviour
{
	public float Sensitivity = 1.0f;

	public float Dampening = 5.0f;

	public KeyCode Require;

	private Vector3 targetPosition;

	protected virtual void Start()
	{
		targetPosition = transform.position;
	}

	protected virtual void Update()
	{
		// A Require of None means input is accepted without any key held.
		if (Require == KeyCode.None || Input.GetKey(Require))
		{
			targetPosition = targetPosition + transform.forward * Input.GetAxisRaw("Vertical") * Sensitivity * Time.deltaTime;
			targetPosition = targetPosition + transform.right   * Input.GetAxisRaw("Horizontal") * Sensitivity * Time.deltaTime;
		}

		// The object keeps easing toward the target even while input is blocked.
		var setPosition = SgtHelper.Dampen3(transform.position, targetPosition, Dampening, Time.deltaTime);

		SgtHelper.SetPosition(transform, setPosition);
	}
}
