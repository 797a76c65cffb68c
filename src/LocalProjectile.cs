/*
 * Runs a projectile locally. Throw gives its Rigidbody an immediate velocity and turns on the
 * trail. The first collision with an object that has no detection, aura or item-trigger component
 * raises TargetHitted, emits hit particles and destroys the projectile. It also destroys itself 5
 * seconds after Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class LocalProjectile : MonoBehaviour
{
	public string PrefabId
	{
		get
		{
			return m_PrefabId;
		}
	}

	public VisualEffectType HitEffectType
	{
		get
		{
			return m_HitEffectType;
		}
	}

	public ProjectileHitType HitType
	{
		get
		{
			return m_HitType;
		}
	}

	public float AreaRadius
	{
		get
		{
			return m_AreaRadius;
		}
	}

	public string HitSoundId
	{
		get
		{
			return m_HitSoundId;
		}
	}

	public List<string> TargetTags
	{
		get
		{
			return m_TargetTags;
		}
	}

	private Rigidbody Rigidbody
	{
		get
		{
			return m_Rigidbody ?? (m_Rigidbody = GetComponent<Rigidbody>());
		}
	}

	private TrailRenderer TrailRenderer
	{
		get
		{
			return m_TrailRenderer ?? (m_TrailRenderer = GetComponent<TrailRenderer>());
		}
	}

	/// <summary>
	/// Starts with an empty handler, so it can be raised without a null check when nobody
	/// subscribes.
	/// </summary>
	public event Action<ProjectileHitInfo, LocalProjectile> TargetHitted = delegate(ProjectileHitInfo a, LocalProjectile b)
	{
	};

	public void Throw(Vector3 velocity)
	{
		// VelocityChange ignores mass, so the vector is added directly to the current velocity.
		Rigidbody.AddForce(velocity, ForceMode.VelocityChange);
		TrailRenderer.enabled = true;
	}

	private void Start()
	{
		m_LifeTime = Time.time;
	}

	private void Update()
	{
		// Timed from Start, not from Throw: a projectile started at 2.0s is destroyed on the first
		// frame after 7.0s.
		if (Time.time - m_LifeTime > 5f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (ShoulHandleCollision(collision.gameObject))
		{
			Debug.Log("LocalProjectile hit " + collision.gameObject.name);
			ProjectileHitInfo obj = new ProjectileHitInfo
			{
				HitReciever = collision.gameObject,
				HitPoint = base.transform.position
			};
			this.TargetHitted(obj, this);
			HitParticles.Emit("Default", base.transform.position);
			// Destroy takes effect at the end of the frame, so the collider is switched off first
			// to stop more contacts in the meantime.
			base.GetComponentInChildren<Collider>().enabled = false;
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private bool HasComponentOnOther<T>() where T : class
	{
		if (m_OtherComponentsCache == null)
		{
			return false;
		}
		for (int i = 0; i < m_OtherComponentsCache.Count; i++)
		{
			if (m_OtherComponentsCache[i] is T)
			{
				return true;
			}
		}
		return false;
	}

	private bool ShoulHandleCollision(GameObject other)
	{
		m_OtherComponentsCache.Clear();
		// Refills the shared list that HasComponentOnOther scans, so it must run before those
		// checks.
		other.GetComponents(m_OtherComponentsCache);
		return !HasComponentOnOther<AIDetection>() && !HasComponentOnOther<PlayerDetection>() && !HasComponentOnOther<EffectAura>() && !HasComponentOnOther<ItemModelTrigger>();
	}

	private const float MAX_LIFETIME = 5f;

	[SerializeField]
	private string m_PrefabId;

	[SerializeField]
	private VisualEffectType m_HitEffectType = VisualEffectType.BulletHit;

	[SerializeField]
	private ProjectileHitType m_HitType;

	[SerializeField]
	private float m_AreaRadius;

	[SerializeField]
	private string m_HitSoundId;

	[SerializeField]
	private List<string> m_TargetTags;

	private List<MonoBehaviour> m_OtherComponentsCache = new List<MonoBehaviour>();

	private Rigidbody m_Rigidbody;

	private TrailRenderer m_TrailRenderer;

	private float m_LifeTime;
}
