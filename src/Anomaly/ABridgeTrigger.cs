/*
 * On the authority side, a collider tagged Default entering this trigger sets the terminal Active
 * and performs it.
 */
using UnityEngine;

namespace Anomaly
{
	public class ABridgeTrigger : Terminal
	{
		[Header("this")]
		public Animator bridgeAnim;

		private void OnTriggerEnter(Collider other)
		{
			if (other.tag == "Default" && HasAuthority)
			{
				AuthSetState(TerminalState.Active);
				AuthPerform();
			}
		}
	}
}
