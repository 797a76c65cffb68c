/*
 * A networked world item: inspector fields set its type, tags, icon and stack limits, while the
 * live Item sits in Data and reaches other peers whenever SetDirty is called. The static Throw
 * methods pack the item and its prefab's designer stats into spawn data, ask NetObjectCreator for
 * the object, and then send it an ItemModelThrowCmd that ThrowCmdHandler turns into a ThrowTrigger
 * throw. OnInit must have run for that command to be handled and for health loss to remove the
 * object; Dissapear drops the health subscription again. Rim lighting is built on enable and
 * rebuilt whenever the item comes to rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Transport;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using Object = System.Object;
using NetObjects;

[RequireComponent(typeof(NetTransformBehaviour))]
public class ItemModel<T> : ObjectModel<T>, ICheckable, IItemModel, IItemModelSimple where T : ItemModelData, new()
{
	[SerializeField, FormerlySerializedAs("type")] private ItemType m_Type;
	[SerializeField, FormerlySerializedAs("tags")] private List<ItemTag> m_ItemTags;
	[SerializeField, FormerlySerializedAs("icon")] private Sprite m_Icon;
	[SerializeField, Header("Only items with type 'Quest' items shining by default on start"), FormerlySerializedAs("forceRimShining")] private bool m_ForceRimShining;
	[SerializeField, FormerlySerializedAs("max")] private int m_Max = 1;
	[SerializeField, FormerlySerializedAs("m_DromCount"), FormerlySerializedAs("dropCount")] private int m_DropCount = 1;
	[FormerlySerializedAs("fireuse")]
	[SerializeField] private bool m_Fireuse;
	[SerializeField, FormerlySerializedAs("removeOnThrowHit")] private bool m_RemoveOnThrowHit;
	[SerializeField] private float m_HintOffsetY = 1.5f;

	private NetObjects.NetTransformBehaviour m_NetTransformBehaviour;
	private IItemComponentWrapper[] m_Components;

	public ItemType Type
	{
		get { return m_Type; }
	}

	/// <summary>
	/// Starts with an empty handler, so Invoke never meets a null delegate.
	/// </summary>
	public event Action<Item> Changed = a => { };

	private NetObjects.NetTransformBehaviour NetTransformBehaviour
	{
		get
		{
			// Fetched on first use and cached; RequireComponent has Unity add this component
			// alongside the model.
			if (m_NetTransformBehaviour == null)
			{
				m_NetTransformBehaviour = GetComponent<NetTransformBehaviour>(); 
			}
			return m_NetTransformBehaviour;
		}
	}

	public uint Uid => (uint) UID;

	public List<ItemTag> Tags => m_ItemTags;
	public Sprite Icon => m_Icon;
	public int DropCount => m_DropCount;
	public bool FireUse => m_Fireuse;
	public bool RemoveOnThrowHit => m_RemoveOnThrowHit;

	public float HealthMax { get { return base.HealthMax.value; } }
	public float Health	{ get { return base.Health.value; } }

	public override void CreateInitialData()
	{
		base.CreateInitialData();
		Data.Item = new Item(this.id, 1);
	}

	public Vector3 HintOffset
	{
		get { return Vector3.up * m_HintOffsetY; }
	}

	/// <summary>
	/// Extra capacity from the visitor's store stat, rounded to whole units; only the ids Wood,
	/// Stone, Leather, Iron and Steel have one, and a null visitor gets 0.
	/// </summary>
	private int GetMaxExtraStat(Player visitor)
	{
		if (visitor == null) { return 0; }
		StatType statType;
		switch (this.id)
		{
			case "Wood":  statType = StatType.WoodStore; break;
			case "Stone":  statType = StatType.StoneStore; break;
			case "Leather":  statType = StatType.LeatherStore; break;
			case "Iron":  statType = StatType.IronStore; break;
			case "Steel":  statType = StatType.SteelStore; break;
			default: return 0;
		}
		return Mathf.RoundToInt(visitor.GetStat(statType).value);
	}

	public void AuthDecreaseHealth(float delta)
	{
		// Non-authoritative copies ignore the call; the authority raises Changed at once and then
		// marks the data dirty so peers receive the new health.
		if (!HasAuthority) return;
		this.Item.health -= delta;
		Changed.Invoke(this.Item);
		SetDirty("HealthChanged");
	}

	/// <summary>
	/// Example: m_Max 10, id Wood and a WoodStore value of 4.6 give 10 + RoundToInt(4.6) = 15.
	/// </summary>
	public int GetMaxAmount(Player visitor)
	{
		return m_Max + GetMaxExtraStat(visitor);
	}

	public void AuthUpdateItem(Item item)
	{
		if (!HasAuthority) { return; }
		Data.Item = item.CopyItem();
		SetDirty("UpdateItem");
	}

	public Item Item
	{
		get
		{
			// Data without an Item gets one from GetItemForPreviousVersionUser on first access,
			// before the getter returns.
			if (Data.Item == null)
			{
				Data.Item = Data.GetItemForPreviousVersionUser(id);
			}
			return Data.Item;
		}
	}

	/// <summary>
	/// Looked up once and cached; wrappers added to the object later are not picked up.
	/// </summary>
	public IReadOnlyList<IItemComponentWrapper> ItemComponents => m_Components ?? (m_Components = GetComponents<IItemComponentWrapper>());

	public KeyValueStorage.UID Sender { get { return Data.Sender; } }	
	
	protected override void OnEnable()
	{
		if (Id != "CaveDiamond")
			InitializeShining();
	}

	public bool Check()
	{
		if (m_Icon == null)
		{
			Debug.LogError("No icon!", this);
			return false;
		}
		return true;
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);


		// This registration is what lets the ItemModelThrowCmd sent by Throw reach ThrowCmdHandler
		// on the spawned object.
		Identity.RegisterCommandHandler<ItemModelThrowCmd>(ThrowCmdHandler);

		Item.HealthEnded += OnHealthEnded;
	}

	/// <summary>
	/// Gives every child renderer except particle renderers a RimLightShining, reusing one already
	/// there so repeated calls add no duplicates, and turns off any Shining on it; the root
	/// object's own renderer is skipped. The lights play only for Quest items or when
	/// m_ForceRimShining is set.
	/// </summary>
	private void InitializeShining()
	{
		List<RimLightShining> lights = new List<RimLightShining>();
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers)
		{
			if (r == null) { continue; }
			if (r is ParticleSystemRenderer) { continue; }
			if (r.gameObject == this.gameObject) { continue; }

			RimLightShining light = r.GetComponent<RimLightShining>();
			if (light == null)
			{
				light = r.gameObject.AddComponent<RimLightShining>();
			}
			lights.Add(light);
			Shining s = r.GetComponent<Shining>();
			if (s != null)
			{
				s.enabled = false;
			}
		}
		if (m_Type == ItemType.Quest || m_ForceRimShining)
		{
			foreach (RimLightShining light in lights)
			{
				light.Play();
			}
		}
	}

	// мы вводим шум, т.к. сервер не может позволить каждым 10-ти игрокам создавать друг на друге предметы - коллайдер не будет работать
	public static void ThrowLoot(NetObjectCreator objectCreator, Item item, Vector3 position, KeyValueStorage.UID sender)
	{
		if (item == null) { return; }
		// Random push between -0.25 and 0.25 on x and z with no vertical part, used as the spawned
		// item's initial velocity.
		var forse = new Vector3(Random.Range(-0.25f, 0.25f), 0.0f, Random.Range(-0.25f, 0.25f));
		Throw(objectCreator, item, position, Quaternion.identity, sender, false, forse);
	}

	public static void Throw(NetObjectCreator objectCreator, Item item, Vector3 offset, Vector3 force, NetBehaviour sender,
		bool isAttack = false, bool absolutePosition = false, Quaternion? initialRotation = null)
	{
		// The offset is relative to the sender unless absolutePosition is set or there is no
		// sender; a sender at (10,0,5) with offset (0,1,0) gives (10,1,5).
		Vector3 position = (absolutePosition || sender == null) ? offset : sender.transform.position + offset;
		Quaternion myRotation = initialRotation == null ? Quaternion.LookRotation(force) : initialRotation.Value;
		Throw(objectCreator, item, position, myRotation, sender != null ? sender.UID : KeyValueStorage.UID.Invalid, isAttack, force);
	}

	public static void Throw(NetObjectCreator objectCreator, Item item, Vector3 position, Quaternion rotation,
		KeyValueStorage.UID sender, bool isAttack, Vector3 force)
	{
		var data = new ItemModelData
		{
			Item = item.CopyItem(),
			Sender = sender
		};
		// Every designer stat on the prefab's IStatHolder goes into the spawn data, so the new
		// object starts with them.
		foreach (var stat in item.prefab.gameObject.GetComponent<IStatHolder>().DesignersStats)
		{
			data.Add(stat);
		}

		var ld = NetData.ItemModelPrefabData(new NetTransformData
		{
			Kinematic = false,
			Position = position,
			Rotation = rotation,
			Velocity = force,
		}, data, new ThrowTriggerData { CanCollide = true });
		var bytes = NetData.SerializeObject(ld);

		// The object is requested in the tile that contains position. Once it exists, the callback
		// sends the throw command, allows spoiling for Spoilable items, and makes this client its
		// temporary owner.
		objectCreator.RequestCreateWithData<IItemModel>(item.id, TileTemplate.GetIndex(position).ToCode(), bytes, delegate (IItemModel created)
		{
			created.SendCommand(new ItemModelThrowCmd { Force = force, Attack = isAttack, Sender = sender });
			if (created.Item.ContainsTag(ItemTag.Spoilable))
				(created).SendCommand(new SpoilageControllerAllowToSpoilingCmd());
			objectCreator.Client.SetTemporaryOwner(objectCreator.Client.MyId, ((MonoBehaviour)created).GetComponent<NetIdentity>().UID);
		}, true);
	}

	private void ThrowCmdHandler(ItemModelThrowCmd cmd)
	{
		// Throwing a HandStone completes that tutorial step for the sending player if it is not
		// complete yet.
		if (this.name.Contains("HandStone"))
		{
			var player = Locator.ObjectCreator.Get<Player>(cmd.Sender);
			if (player != null && !player.Tutorial.ThrowHandStone.IsComplete)
			{
				player.Tutorial.ThrowHandStone.CmdComplete();
			}
		}		
		this.Item.ReceiveCommand(this, cmd);
		var throwTrigger = GetComponent<ThrowTrigger>();
		// Without a ThrowTrigger the sender is not stored and nothing is marked dirty.
		if (throwTrigger == null)
		{
			return;
		}
		throwTrigger.AuthThrow(cmd.Attack);
		Data.Sender = cmd.Sender;
		SetDirty();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		if (HasAuthority)
		{
			Item.ModelUpdate(this, Time.deltaTime);
		}
		if (Item.Dirty)
		{
			SetDirty("Item is dirty");
		}
		var shouldSedUpdateResult = NetTransformBehaviour.ShouldSendUpdate();
		// This is true on the first frame the transform stops needing updates after it was moving,
		// that is, when the item comes to rest.
		if (m_WasMoving && !shouldSedUpdateResult.SendUpdate && Id!= "CaveDiamond")
		{
			InitializeShining();
			StartCoroutine(MoveLights());
		}
		m_WasMoving = shouldSedUpdateResult.SendUpdate;
	}

	/// <summary>
	/// Lifts the child lights by about 0.2 units over 0.4 seconds. Each frame adds 0.2 × deltaTime
	/// / 0.4, so at 60 fps that is about 0.0083 per frame over some 24 frames.
	/// </summary>
	private IEnumerator MoveLights()
	{
		var lights = ComponentHelper.FindComponentsInGameObject<Light>(gameObject, ComponentHelper.SeekPriority.ChildrenOnly);
		const float lightMoveTime = 0.4f;
		float lightMoveFinishTime = Time.time + lightMoveTime;
		while (Time.time < lightMoveFinishTime)
		{
			yield return new WaitForEndOfFrame();
			foreach (Light l in lights)
			{
				l.transform.position = l.transform.position + new Vector3(0f, 0.2f, 0f) * (Time.deltaTime/lightMoveTime);
			}
		}
	}

	public void Dissapear(bool playParticles)
	{
		// Emits hit particles at most once per object, only when playParticles is false, and never
		// for RadCan. Pickup and health loss pass true; Eat and OnDestroy pass false.
		if (id != "RadCan" && !playParticles && !m_ParticlesPlayed)
		{
			m_ParticlesPlayed = true;
			HitParticles.Emit(id, transform.position);
		}
		Item.HealthEnded -= OnHealthEnded;
	}

	private void OnHealthEnded()
	{
		Dissapear(true);
		Remove();
	}

	public void Pickup()
	{
		Dissapear(true);
		Remove();
	}

	public void Eat()
	{
		Dissapear(false);
		Remove();
	}

	protected virtual void OnDestroy()
	{
		// m_ParticlesPlayed stops a second emission when Eat already emitted.
		Dissapear(false);
	}

	public void AuthThrowHit(float value = 1)
	{
		// Unlike AuthDecreaseHealth, this neither checks authority nor raises Changed; it only
		// lowers health by value and marks the data dirty.
		this.Item.health -= value;
		SetDirty();
	}

	bool m_WasMoving = false;
	bool m_ParticlesPlayed = false;

	/// <summary>
	/// Changed fires after both serialization and deserialization, so listeners on every side see
	/// the current Item.
	/// </summary>
	protected override void PostSerialize()
	{
		base.PostSerialize();
		Changed.Invoke(this.Item);
	}

	protected override void PostDeserialize()
	{
		base.PostDeserialize();
		Changed.Invoke(this.Item);
	}

	public override String DebugInfo
	{
		get { return base.DebugInfo + "\n Item: " + this.Item.ToString() + ", fr: " + this.Item.Freshness + ", tmp: " + this.Item.Temperature; }
	}

	GameObject IItemModel.gameObject => gameObject;
}
