/*
 * Animation event that shows the arrow for any nonzero state and hides it for zero.
 */
using UnityEngine;

public class BowAnimationEvents : MonoBehaviour
{
	[SerializeField]
	private GameObject arrow;

	public void SetArrowActive(int state)
	{
		arrow.SetActive(state != 0);
	}
}
