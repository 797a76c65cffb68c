/*
 * Lets a player use the hologram trap only while the base usability check passes and the trap is
 * not dead.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace NetObjects
{
	public class HologramTrapUsable : ItemUsable
	{
		private IObjectModel m_Trap;

		private IObjectModel Trap => m_Trap ?? (m_Trap = GetComponent<HologramTrap>());

		public override bool CanBeUsedBy(Player sender)
		{
			if (!base.CanBeUsedBy(sender))
			{
				return false;
			}
			return !Trap.Dead;
		}
	}
}
