/*
 * On activation it looks for a Turret among colliders within 15 units, caches it with its
 * Animator, and sends the activating player as the turret's sender. It then shows the turret;
 * errors loop the error bubbles.
 */
using UnityEngine;
using KeyValueStorage;

namespace SideQuest1
{
	public class TurretControllerTerminal : Terminal
	{
		private Animator turretAnimator;

		private Turret turret;

		protected override void VisualPerformActive(UID sender)
		{
			base.VisualPerformActive(sender);
			if (!this.turret)
			{
				// The search runs only while no turret is cached. Later activations reuse that
				// turret and do not resend the sender.
				Collider[] array = Physics.OverlapSphere(base.gameObject.transform.position, 15f);
				for (int i = 0; i < array.Length; i++)
				{
					this.turret = array[i].GetComponent<Turret>();
					if (this.turret)
					{
						this.turretAnimator = this.turret.GetComponent<Animator>();
						this.turret.CmdSetSender(Locator.ObjectCreator.Get<Player>(sender));
						break;
					}
				}
			}
			this.turret.AuthShowTurret();
			base.LoopBubbles(this.dmz, -1f);
		}

		protected override void VisualPerformError(UID sender)
		{
			base.VisualPerformError(sender);
			base.LoopBubbles(this.m_Error, -1f);
		}
	}
}
