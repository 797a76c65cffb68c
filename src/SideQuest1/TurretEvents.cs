/*
 * Relays Activating and Deactivating calls to the Turret on this object, stopping all its
 * coroutines before deactivating it.
 */
using UnityEngine;

namespace SideQuest1
{
	public class TurretEvents : MonoBehaviour
	{
		private Turret m_Turret;

		private void Start()
		{
			this.m_Turret = base.GetComponent<Turret>();
		}

		public void Activating()
		{
			this.m_Turret.Activate();
		}

		public void Deactivating()
		{
			this.m_Turret.StopAllCoroutines();
			this.m_Turret.Deactivate();
		}
	}
}
