/*
 * Handles the networked hit logic of a thrown item. The authority arms the item with AuthThrow; a
 * qualifying contact then reaches AuthHit, which sends a throw-hit command for tagged targets and
 * calls AuthDestroyItem. AuthDestroyItem clears CanCollide, syncs the data, broadcasts the contact
 * point by RPC and removes the item one second later. On every peer the RPC handler stores that
 * point, and OnUpdate hides and stops the item once it comes within one unit of it.
 */
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

[DisallowMultipleComponent]
public class ThrowTrigger : NetBehaviour<ThrowTriggerData>
{
	private const float MISSILE_DESTROY_DELAY = 1.5f;

	public List<string> tags = new List<string> { "Player", "Enemy" };

	private Vector3 m_CollisionPosition;

	private bool m_DestroyProcessRunning;

	private TrailRenderer m_TrailRenderer;

	private List<MonoBehaviour> m_OtherComponentsCache = new List<MonoBehaviour>();

	private ItemModel m_Model;

	private float m_ThrowTime = -1f;

	private IEnumerator routine;

	private TrailRenderer TrailRenderer
	{
		get
		{
			if (m_TrailRenderer == null)
			{
				m_TrailRenderer = GetComponent<TrailRenderer>();
			}
			return m_TrailRenderer;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		TrailRenderer.Clear();
	}

	private void EnableTrail(bool value)
	{
		if (!(TrailRenderer == null))
		{
			TrailRenderer.Clear();
			TrailRenderer.enabled = value;
		}
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		Identity.RegisterRPCHandler<CollisionEnterRpc>(CollisionHandler);
		// Peers without authority show the trail only while the synced data says the item can
		// collide.
		if (!base.HasAuthority)
		{
			EnableTrail(base.Data.CanCollide);
		}
	}

	public override void OnAuthority(bool hasAuthority)
	{
		base.OnAuthority(hasAuthority);
		Rigidbody component = GetComponent<Rigidbody>();
		if (!component.isKinematic)
		{
			component.collisionDetectionMode = CollisionDetectionMode.Continuous;
		}
	}

	public override void OnUpdate()
	{
		// Vector3.zero means no contact point is pending. The snap happens once the item is within
		// 1 unit of the point, which is then cleared so this block runs only once.
		if (m_CollisionPosition != Vector3.zero && Vector3.Distance(m_CollisionPosition, base.transform.position) < 1f)
		{
			base.transform.position = m_CollisionPosition;
			m_CollisionPosition = Vector3.zero;
			Rigidbody component = GetComponent<Rigidbody>();
			foreach (Renderer renderer in ComponentHelper.FindComponentsInGameObject<Renderer>(base.gameObject, ComponentHelper.SeekPriority.ChildrenFirst))
			{
				renderer.enabled = false;
			}
			component.isKinematic = !component.isKinematic;
			component.useGravity = false;
			EnableTrail(false);
			ItemModel.Dissapear(false);
		}
		// Destroys attack throws that hit nothing: an item thrown at 10.0s is destroyed on the
		// first update after 11.5s, and resetting the timer to -1 stops it firing again.
		if (base.HasAuthority && m_ThrowTime > 0f && Time.time - m_ThrowTime > MISSILE_DESTROY_DELAY)
		{
			m_ThrowTime = -1f;
			if (!m_DestroyProcessRunning)
			{
				AuthDestroyItem();
			}
		}
	}

	private ItemModel ItemModel
	{
		get
		{
			if (m_Model == null)
			{
				m_Model = GetComponent<ItemModel>();
			}
			return m_Model;
		}
	}

	private void CollisionHandler(CollisionEnterRpc rpc)
	{
		// Only items marked RemoveOnThrowHit record the contact point; other items ignore the RPC.
		if ((bool)ItemModel && ItemModel.RemoveOnThrowHit)
		{
			m_CollisionPosition = rpc.collisionPosition;
		}
	}

	public void AuthThrow(bool attack)
	{
		if (!base.HasAuthority)
		{
			Debug.LogError("Can't throw without authority!");
			return;
		}
		base.Data.CanCollide = true;
		base.Data.IsAttack = attack;
		EnableTrail(attack);
		if (attack)
		{
			m_ThrowTime = Time.time;
		}
		SetDirty("AuthThrow");
	}

	public void OnCollisionEnter(Collision collision)
	{
		if (ShoulHandleCollision(collision.gameObject) && base.HasAuthority && base.Data.CanCollide)
		{
			AuthHit(collision.transform, true);
		}
	}

	public void OnTriggerEnter(Collider other)
	{
		if (ShoulHandleCollision(other.gameObject) && base.HasAuthority && base.Data.CanCollide)
		{
			AuthHit(other.transform, false);
		}
	}

	private void AuthHit(Transform other, bool isCollision)
	{
		NetIdentity otherIdentity = other.GetComponent<NetIdentity>();
		IItemModel itemModel = GetComponent<IItemModel>();
		UID sender = itemModel.Sender;
		// Hitting anything without a NetIdentity ends the throw at once and sends no hit command.
		if (otherIdentity == null)
		{
			AuthDestroyItem();
			return;
		}
		// Contact with the thrower itself is ignored and leaves the item armed.
		if ((uint)otherIdentity.UID == sender)
		{
			return;
		}
		if (itemModel != null)
		{
			itemModel.AuthThrowHit(Weapon.Has(itemModel.Id) ? Weapon.Info(itemModel.Id).throwDbFailCost : 1f);
		}
		Player player = Locator.ObjectCreator.Get<Player>(sender);
		// No hit command is sent if the target is the thrower's own creature while creature
		// friendly fire is off, or any player while game-wide friendly fire is off.
		if (player != null && ((!player.Creatures.FriendlyFire && player.Creatures.Creature != null && (uint)otherIdentity.UID == (uint)player.Creatures.Creature.UID) || (!Locator.GameInfo.FriendlyFire && Locator.ObjectCreator.Get<Player>(otherIdentity.UID) != null)))
		{
			AuthDestroyItem();
			return;
		}
		// Targets without a listed tag get no command, but the item is still destroyed below.
		if (tags.Contains(other.tag))
		{
			SendCommand(new ObjModelThrowHitCmd
			{
				Receiver = sender,
				HitReceiver = otherIdentity.UID,
				Point = itemModel.Position,
				ItemId = itemModel.Id
			});
		}
		AuthDestroyItem();
	}

	private IEnumerator DestroyRoutine()
	{
		yield return new WaitForSeconds(1f);
		ItemModel component = GetComponent<ItemModel>();
		if ((bool)component && component.RemoveOnThrowHit)
		{
			component.Remove();
		}
		routine = null;
	}

	private void AuthDestroyItem()
	{
		// Set first so the OnUpdate timer cannot start a second destroy.
		m_DestroyProcessRunning = true;
		base.Data.CanCollide = false;
		SetDirty("DestroyItem");
		// Sent reliably and in sequence so every peer gets the final contact point for its
		// OnUpdate snap.
		SendRpc(new CollisionEnterRpc
		{
			collisionPosition = base.transform.position
		}, true, Channel.ReliableSequenced);
		routine = DestroyRoutine();
		StartCoroutine(routine);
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
		other.GetComponents(m_OtherComponentsCache);
		// Nothing counts unless the throw is an armed attack. Besides the detection filters,
		// contacts with other thrown items and with CreatureCollisionKostil objects are skipped.
		return base.Data.IsAttack && base.Data.CanCollide && !HasComponentOnOther<AIDetection>() && !HasComponentOnOther<PlayerDetection>() && !HasComponentOnOther<EffectAura>() && !HasComponentOnOther<ItemModelTrigger>() && !HasComponentOnOther<ThrowTrigger>() && !HasComponentOnOther<CreatureCollisionKostil>();
	}
}
