using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest1
{
	/// <summary>
	/// Launches the local projectiles of its object and hits the tagged targets they reach with
	/// its damage: one target, or every target within the projectile's area radius.
	/// </summary>
	public class ProjectileManager : MonoBehaviour
	{
		[SerializeField]
		private LocalProjectile[] m_Projectiles;

		[SerializeField]
		private float m_Damage = 10f;

		public void AuthLaunchProjectile(string prefabId, Vector3 position, Vector3 velocity, Quaternion rotation)
		{
			LocalProjectile prefab = m_Projectiles.FirstOrDefault(p => p.PrefabId == prefabId);
			if (prefab == null)
			{
				Debug.LogErrorFormat("No projectile with id {0} on {1}", prefabId, name);
				return;
			}

			LocalProjectile projectile = Instantiate(prefab, position, rotation);
			projectile.TargetHitted += OnTargetHitted;
			projectile.Throw(velocity);
		}

		// The hit names the projectile (ObjModelGetHitCmd.ItemId): a collapse falls only to a missile
		// (CollapseGetHitHandler), an object model takes the damage.
		private void OnTargetHitted(ProjectileHitInfo hit, LocalProjectile projectile)
		{
			IEnumerable<GameObject> reached = projectile.HitType == ProjectileHitType.AreaOfEffect
				? Physics.OverlapSphere(hit.HitPoint, projectile.AreaRadius).Select(c => c.gameObject)
				: new[] { hit.HitReciever };

			IEnumerable<NetIdentity> targets = reached
				.Where(o => o != null && projectile.TargetTags.Contains(o.tag))
				.Select(o => o.GetComponentInParent<NetIdentity>())
				.Where(t => t != null && !(t.GetComponent<IObjectModel>()?.Dead ?? false))
				.Distinct();

			NetIdentity identity = GetComponent<NetIdentity>();
			foreach (NetIdentity target in targets)
				identity.SendCommand(new ObjModelGetHitCmd
				{
					Receiver = (uint)target.UID,
					Point = hit.HitPoint,
					Damage = m_Damage,
					Attacker = identity.UID,
					ApplyEffects = true,
					InitiateOwnEffect = true,
					ItemId = projectile.PrefabId
				});
		}
	}
}
