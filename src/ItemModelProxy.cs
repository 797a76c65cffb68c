/*
 * Presents an item model built from inspector-set id, count, health and tags, without network
 * behaviour. Its Item is created lazily from those fields, and when an IBuildable sibling exists,
 * that component's current health overrides the stored health on every read. Identity, position
 * and removal come from the pooled object on the same GameObject, while network calls such as
 * sending commands, throwing hits or getting the locator only log errors.
 */
using System;
using System.Collections.Generic;
using NetObjects;
using Transport;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(IPoolObject))]
public class ItemModelProxy : MonoBehaviour, IItemModel, INetBahaviour
{
	private IPoolObject m_Model;

	[SerializeField, FormerlySerializedAs("itemId")] private string m_ItemId;
	[SerializeField, FormerlySerializedAs("itemCount")] private int m_ItemCount;
	[SerializeField, FormerlySerializedAs("itemHealth")] private float m_ItemHealth;
	[SerializeField, FormerlySerializedAs("tags")] private List<ItemTag> m_ItemTags;

	private Item m_Item;

	public Item Item
	{
		get
		{
			var prefabHp = GetComponent<IBuildable>();
			// The item is built once, so count changes made on the returned object persist between
			// reads until AuthUpdateItem replaces it.
			if (m_Item == null)
			{
				m_Item = new Item(m_ItemId, 1)
				{
					Count = m_ItemCount,
					health = prefabHp!= null ? prefabHp.Health.value : m_ItemHealth,
				};
			}
			// Health is refreshed on every access, so damage to a buildable shows up without
			// rebuilding the item.
			m_Item.health = prefabHp!= null ? prefabHp.Health.value : m_ItemHealth;
			return m_Item;
		}
	}

	public void AuthUpdateItem(Item item)
	{
		var prefabHp = GetComponent<IBuildable>();
		// Only the id and count are taken from the given item; its health is replaced by the
		// buildable's or the serialized value.
		m_Item = new Item(item.id, 1)
		{
			Count = item.Count,
			health = prefabHp!= null ? prefabHp.Health.value : m_ItemHealth,
		};
	}

	public KeyValueStorage.UID UID => Model.UID;
	public string Id => m_ItemId;
	public uint Uid => (uint)Model.UID;
	public Sprite Icon => global::Item.Icon(Id);
	public bool FireUse => Item.fireuse;
	public int DropCount => Item.dropCount;
	public float HealthMax => Item.healthMax;
	public float Health => (float) Item.health;
	public ItemType Type => Item.type;
	public List<ItemTag> Tags => m_ItemTags;
	public KeyValueStorage.UID Sender => KeyValueStorage.UID.Invalid;

	public Vector3 Position { get { return transform.position; } }
	public Quaternion Rotation { get { return transform.rotation; } }

	public int GetMaxAmount(Player visitor)
	{
		return Item.GetMaxAmount(visitor);
	}


	public IReadOnlyList<IItemComponentWrapper> ItemComponents => Array.Empty<IItemComponentWrapper>();

	public virtual void AuthThrowHit(float value = 1)
	{
		Debug.LogError("Can't throw hit from ItemModelProxy");
	}

	public void SendCommand<T>(T msg) where T : CmdMsgBase
	{
		Debug.LogError("Can't send msg from ItemModelProxy");
	}

	public GameServiceLocator Locator
	{
		get { Debug.LogError("Can't get Locator on itemModelProxy"); return null; }
	}

	public NetObjects.NetIdentity Identity { get { Debug.LogError("Can't get Identity on itemModelProxy"); return null; } }
	public IPoolObject Model => m_Model ?? (m_Model = GetComponent<IPoolObject>());
	public Vector3 HintOffset => Vector3.up * 1.5f;

	public  void Pickup()
	{
		Model.Remove();
	}

	GameObject IItemModel.gameObject => gameObject;
}
