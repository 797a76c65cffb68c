/*
 * On each successful activation it finds a nearby Turret if none is assigned. It then alternates
 * the turret's weapon between the missile variant and the plain machinegun, showing the matching
 * bubble text.
 */
using NetObjects;
using KeyValueStorage;
using UnityEngine;

namespace SideQuest1
{
	public class TurretWeaponChangerTerminal : Terminal
	{
		[SerializeField]
		private Turret turret;

		[Header("Special texts")]
		[SerializeField]
		private string[] m_Machingunmode;

		[SerializeField]
		private string[] m_Rocketmode;

		private bool m_Flag;

		protected override void VisualPerformActive(UID sender)
		{
			if (!this.turret)
			{
				Collider[] array = Physics.OverlapSphere(base.gameObject.transform.position, 15f);
				for (int i = 0; i < array.Length; i++)
				{
					this.turret = array[i].GetComponent<Turret>();
					if (this.turret)
					{
						break;
					}
				}
			}
			this.Activate();
		}

		protected override void VisualPerformError(UID sender)
		{
			base.VisualPerformError(sender);
			base.LoopBubbles(this.m_Error, -1f);
		}

		/// <summary>
		/// m_Flag starts false, so the first use selects MachinegunWithMissile and the second
		/// selects Machinegun. The flag flips after every call.
		/// </summary>
		private void Activate()
		{
			if (this.m_Flag)
			{
				this.turret.Weapon = Turret.WeaponType.Machinegun;
				base.LoopBubbles(this.m_Machingunmode, -1f);
			}
			else
			{
				this.turret.Weapon = Turret.WeaponType.MachinegunWithMissile;
				base.LoopBubbles(this.m_Rocketmode, -1f);
			}
			this.m_Flag = !this.m_Flag;
		}
	}
}
