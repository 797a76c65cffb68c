/*
 * Holds one stack of an inventory item: its id, count, health, freshness and temperature, plus a
 * set of component data objects cloned from the item's prefab. Each constructor calls Init first,
 * which resolves the prefab and builds the component array. Serialization, copying, and the
 * command, event and update dispatch methods all iterate that array. Setters for count, health,
 * freshness and temperature notify Changed subscribers. The network format stores each component
 * as a size-prefixed record, so a reader can skip or recover from an unknown or damaged one.
 * Static helpers merge stacks using count-weighted averages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Transport;
using UnityEngine;

[Serializable]
public class Item : IItemInternal
{
	#region Constants
	
	/// <summary>
	/// Item ids in the "Items" prefab group, loaded once by the first Init or Exist and shared by
	/// every item.
	/// </summary>
	static List<string> ids;

	public const float FRESHNESS_MAX = 100;

	public const float TEMPERATURE_MAX = 100;
	
	public const string EFFECT_SPOILED_ID = "Spoiled";

	public const string EFFECT_ROTTEN_ID = "Rotten";

	public const string EFFECT_FROZEN_ID = "FrozenMeal";

	public const string EFFECT_INDIGESTIONN_ID = "Indigestion";

	#endregion

	#region Loading
	
	public string id;
	
	/*anticheat*/ ObscuredInt m_Count;
	public /*anticheat*/ ObscuredInt Count
	{
		get => m_Count;
		set
		{
			m_Count = value;
			CallChangedEvent();
		}
	}
	
	/*anticheat*/ ObscuredFloat _health;
	public /*anticheat*/ ObscuredFloat health
	{
		get => _health;
		set
		{
			_health = value;
			CallChangedEvent();

			// HealthEnded fires on every assignment of zero or less, not only when health first
			// drops to zero.
			if (_health <= 0)
			{
				HealthEnded();
			}
		}
	}

	/// <summary>
	/// Unsubscribing only nulls the slot; CallChangedEvent drops nulls as it goes, so a handler
	/// that unsubscribes during a callback does not shift the indices of the running loop. If a
	/// handler was added twice, one removal clears only its first entry.
	/// </summary>
	private readonly List<Action<Item>> m_ChangedList = new List<Action<Item>>();
	
	float m_Freshness;
	public float Freshness
	{
		get => m_Freshness;
		set
		{
			// Setting 130 stores 100; setting -5 stores 0, which then raises FreshnessEnded.
			m_Freshness = Mathf.Clamp(value, 0, FRESHNESS_MAX);
			CallChangedEvent();

			if (m_Freshness <= 0)
			{
				FreshnessEnded();
			}
		}
	}

	public float FreshnessInPercents
	{
		get { return Mathf.Clamp01(Freshness / FRESHNESS_MAX); }
	}

	public event Action HealthEnded = () => { };

	public event Action FreshnessEnded = () => { };

	public SpoilageState ItemSpoilageState
	{
		get
		{
			// Above 50 is Normal, above 25 up to 50 is Spoiled, and 25 or below is Rotten. For
			// example, exactly 50 is Spoiled.
			if (Freshness > FRESHNESS_MAX / 2f)
				return SpoilageState.Normal;
			else if (Freshness > FRESHNESS_MAX / 4f)
				return SpoilageState.Spoiled;
			else
				return SpoilageState.Rotten;
		}
	}

	float m_Temperature;
	public float Temperature
	{
		get { return m_Temperature; }
		set
		{
			m_Temperature = Mathf.Clamp(value, 0, TEMPERATURE_MAX);
			CallChangedEvent();
		}
	}

	public FreezingState ItemFreezingState
	{
		get
		{
			// Above about 66.7 is Warm, above about 33.3 is Cooled, and the rest is Frozen. For
			// example, 50 gives Cooled.
			if (Temperature > TEMPERATURE_MAX * 2.0f / 3.0f)
				return FreezingState.Warm;
			else if (Temperature > TEMPERATURE_MAX * 1.0f / 3.0f)
				return FreezingState.Cooled;
			else
				return FreezingState.Frozen;
		}
	}

	public event Action<Item> Changed
	{
		add { m_ChangedList.Add(value); }
		remove
		{
			int ind = m_ChangedList.IndexOf(value);
			if (ind >= 0)
				m_ChangedList[ind] = null;
		}
	} 

	/// <summary>
	/// Only id, count and health feed the hash; freshness, temperature and components do not.
	/// </summary>
	public override int GetHashCode()
	{
		int result = 0;
		result = (result * 397) ^ id.GetHashCode();
		result = (result * 397) ^ Count.GetHashCode();
		result = (result * 397) ^ health.GetHashCode();
		return result;
	}

	public override bool Equals(object obj)
	{
		Item item = obj as Item;
		if (item == null)
			return false;
		// Equality is hash equality, so two items with the same id, count and health compare equal
		// even if their freshness or components differ.
		return item.GetHashCode() == GetHashCode();
	}

	public ItemType type { get; private set; }

	public bool fireuse { get; private set; }

	public float healthMax { get; private set; }

	public int eqSlot
	{
		get
		{
			if (type < ItemType.Helm || type >= ItemType.Quest)
				return -1;
			// Equipment slot is the offset from Helm, for example Helm gives 0. Types outside
			// Helm..Quest (Quest excluded) give -1.
			return (sbyte)type - (sbyte)ItemType.Helm;
		}
	}

	public string effectId
	{
		get { return id; }
	}

	public string hitEffectId
	{
		// For example, id "Axe" gives "AxeHit".
		get { return id + "Hit"; }
	}

	public int dropCount { get; private set; }

	public int GetMaxAmount(Player visitor)
	{
		return prefab.GetMaxAmount(visitor);
	}

	public IItemModel prefab { get; private set; }

	#endregion

	List<ItemTag> Tags = new List<ItemTag>();

	/// <summary>
	/// On a missing id, an unknown id or a missing prefab this logs and returns early, so type,
	/// prefab and components stay unset. The components array then stays empty.
	/// </summary>
	private void Init(string id)
	{
		this.id = id;

		if (string.IsNullOrEmpty(id))
		{
			Debug.LogError("Item id not assigned yet");
			return;
		}

		if (ids == null)
			ids = PrefabStorage.GetGroupIds("Items");

		if (ids == null || !ids.Contains(id))
		{
			Debug.LogError("Item not found: " + id);
			return;
		}

		this.prefab = ModelPrefab(id);

		if (this.prefab == null)
		{
			Debug.LogError("Couldn't find prefab for item: " + id);
			return;
		}

		// The prefab's stat holder gets its initial data created once, before this item copies
		// fields from the prefab.
		var statContainer = this.prefab.gameObject.GetComponent<IStatHolder>();

		if (statContainer != null && !statContainer.StatsCreated)
		{
			statContainer.CreateInitialData();
		}

		this.type = prefab.Type;

		this.fireuse = prefab.FireUse;
		this.healthMax = prefab.HealthMax;
		this.dropCount = prefab.DropCount;
		this.Tags = new List<ItemTag>(prefab.Tags);

		// This goes through the health setter, so a healthMax of zero or less raises HealthEnded
		// already during construction.
		this.health = this.healthMax;

		if (this.prefab.ItemComponents.Count > 0)
		{
			m_Components = new ItemComponent[this.prefab.ItemComponents.Count];

			// All component data is created before any Init runs, so every component's Init sees
			// the complete array.
			for (int i = 0; i < this.m_Components.Length; i++)
			{
				this.m_Components[i] = this.prefab.ItemComponents[i].CreateData();
			}

			for (int i = 0; i < this.m_Components.Length; i++)
			{
				this.m_Components[i].Init(this);
			}
		}
		else
		{
			this.m_Components = Array.Empty<ItemComponent>();
		}
	}

	public Item(string id, int count = 1)
	{
		Init(id);
		Count = count;
		health = healthMax;
		Freshness = FRESHNESS_MAX;
		Temperature = TEMPERATURE_MAX;
	}

	/// <summary>
	/// Takes an explicit health; ItemModelData uses this to rebuild items from the older
	/// count-and-health format.
	/// </summary>
	public Item(string id, int count, float health)
	{
		Init(id);
		Count = count;
		this.health = health;
		Freshness = FRESHNESS_MAX;
		Temperature = TEMPERATURE_MAX;
	}

	/// <summary>
	/// This format carries only id, count and health; freshness and temperature start at their
	/// maximums, as for a new item.
	/// </summary>
	public Item(BinaryReader reader)
	{
		var tmpId = reader.ReadString();
		Init(tmpId);
		Count = reader.ReadInt32();
		health = reader.ReadSingle();
		Freshness = FRESHNESS_MAX;
		Temperature = TEMPERATURE_MAX;

		Debug.Log("Item id: " + this.id);
		Debug.Log("Item count: " + Count);
		Debug.Log("Item health: " + health);
	}

	public Item(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
		var tmpId = reader.ReadString();
		this.Init(tmpId);

		this.Count = reader.ReadInt32();
		this.health = reader.ReadSingle();
		this.Freshness = reader.ReadSingle();
		this.Temperature = reader.ReadSingle();

		// The count is one byte, matching the byte cast in Serialize.
		byte componentCount = reader.ReadByte();

		for (int i = 0; i < componentCount; i++)
		{
			ushort cmpSize = reader.ReadUInt16();

			// The position is taken after the size field, so cmpSize covers the type id plus
			// payload, which matches endPosition - typeIdPosition in Serialize.
			uint cmpStartPos = reader.Position;

			ItemComponentInternals.ItemComponentType type = (ItemComponentInternals.ItemComponentType)reader.ReadUInt16();

			int cmpIdx = GetComponentIndex(type);

			// A component type this item lacks is skipped, and the reader is then moved to the end
			// of its record.
			if (cmpIdx != -1)
			{
				try
				{
					m_Components[cmpIdx].Deserialize(reader, formatVersion);

					// A size mismatch resets the component to prefab defaults; a short or long read is
					// moved to the record boundary below.
					if (reader.Position - cmpStartPos != cmpSize)
					{
						// This should not be valid
						Debug.LogError(string.Format("Deserialization: {0} -- invalid size.", type));
						m_Components[cmpIdx] = this.prefab.ItemComponents[cmpIdx].CreateData();
					}
				}
				catch (Exception ex)
				{
					// If something fails during deserialization use default data
					UnityEngine.Debug.LogException(ex);
					m_Components[cmpIdx] = this.prefab.ItemComponents[cmpIdx].CreateData();
				}
			}

			// Seeking to start + size on every path keeps the stream aligned after a skip, an
			// exception or a wrong-length read.
			reader.Seek(cmpStartPos + cmpSize);
		}

		// Every component is attached here, including ones replaced by fresh CreateData copies,
		// which have no item yet.
		for (int i = 0; i < this.m_Components.Length; i++)
		{
			this.m_Components[i].Init(this);
		}
	}

	/// <summary>
	/// The layout is id, count, health, freshness, temperature, a byte component count, then for
	/// each component a ushort size, a ushort type and the payload. The size is first written as 0
	/// and filled in after the payload. For example, a 6-byte payload gives size 2 + 6 = 8.
	/// </summary>
	public void Serialize(NetworkWriter writer, bool clean = false)
	{
		writer.Write(this.id);
		writer.Write((int)this.Count);
		writer.Write((float)this.health);
		writer.Write(this.Freshness);
		writer.Write(this.Temperature);

		writer.Write((byte)this.m_Components.Length);

		foreach (var c in this.m_Components)
		{
			uint lengthPosition = writer.Position;
			writer.Write((ushort)0);

			uint typeIdPosition = writer.Position;
			writer.Write((ushort)c.Type);

			c.Serialize(writer);

			uint endPosition = writer.Position;
			writer.Seek(lengthPosition);
			writer.Write((ushort)(endPosition - typeIdPosition));
			writer.Seek(endPosition);
		}

		// ItemModelData passes clean: true, clearing Dirty once the item has been written.
		if (clean)
			this.Dirty = false;
	}

	void IItemInternal.OnChanged()
	{
		CallChangedEvent();
	}

	/// <summary>
	/// The constructor builds default components from the prefab, and these are then replaced by
	/// clones at the same indices; both arrays come from the same prefab list. Changed subscribers
	/// are not copied.
	/// </summary>
	public Item CopyItem()
	{
		Item newItem = new Item(id, Count);
		newItem.health = health;
		newItem.Freshness = this.Freshness;
		newItem.Temperature = this.Temperature;

		for (int i = 0; i < this.m_Components.Length; i++)
		{
			newItem.m_Components[i] = this.m_Components[i].Clone();
		}

		for (int i = 0; i < this.m_Components.Length; i++)
		{
			// Clone detaches each copy from its item, so each copy must be re-attached to the new
			// item here.
			newItem.m_Components[i].Init(newItem);
		}

		return newItem;
	}
	
	const string meshPath = "Prefabs/Items/";

	public string Mesh(IObjectModel obj)
	{
		// For example, type Helm, id "Cap" and obj.id "M" give "Prefabs/Items/Helm/CapM".
		return meshPath + type + "/" + id + obj.id;
	}

	public bool ContainsTag(ItemTag tag)
	{
		foreach (var str in Tags)
		{
			if (str == tag)
				return true;
		}
		return false;
	}

	public void DecreaseFreshness(float delta)
	{
		// Warm keeps the full delta, Cooled keeps 0.1 of it and Frozen keeps 0.05. For example, a
		// delta of 10 on a Cooled item removes 1.
		switch (ItemFreezingState)
		{
			case FreezingState.Warm:
				delta *= 1f;
				break;
			case FreezingState.Cooled:
				delta *= 0.1f;
				break;
			case FreezingState.Frozen:
				delta *= 0.05f;
				break;
			default:
				break;
		}

		Freshness -= delta;
	}

	/// <summary>
	/// Only Spoilable items vary with state. For example, a Spoilable "Fish" at freshness 20 and
	/// temperature 10 yields "Fish:Rotten", "Indigestion" and "FrozenMeal".
	/// </summary>
	public List<string> GetEffects()
	{
		List<string> effects = new List<string>();

		if (this.ContainsTag(ItemTag.Spoilable))
		{
			var spoilageState = ItemSpoilageState;

			switch (spoilageState)
			{
				case SpoilageState.Normal:
					effects.Add(this.id);
					break;
				case SpoilageState.Spoiled:
					effects.Add(this.id + ":Spoiled");
					break;
				case SpoilageState.Rotten:
					effects.Add(this.id + ":Rotten");
					effects.Add(EFFECT_INDIGESTIONN_ID);
					break;
				default:
					break;
			}

			var freezingState = ItemFreezingState;

			switch (freezingState)
			{
				case FreezingState.Frozen:
					effects.Add(EFFECT_FROZEN_ID);
					break;
				default:
					break;
			}
		}
		else
		{
			effects.Add(this.id);
		}

		return effects;
	}

	private ItemComponent[] m_Components = Array.Empty<ItemComponent>();

	/// <summary>
	/// Returns the first component with a matching type, or -1 if there is none; the network
	/// constructor uses it to map records to slots.
	/// </summary>
	public int GetComponentIndex(ItemComponentInternals.ItemComponentType type)
	{
		for (int i = 0; i < this.m_Components.Length; i++)
		{
			if (this.m_Components[i].Type == type)
				return i;
		}

		return -1;
	}

	/// <summary>
	/// Returns the first component assignable to T, including subclasses, or null.
	/// </summary>
	public T GetComponent<T>() where T : ItemComponent
	{
		for (int i = 0; i < this.m_Components.Length; i++)
		{
			if (this.m_Components[i] is T ret)
			{
				return ret;
			}
		}

		return null;
	}

	public bool TryGetComponent<T>(out T result) where T : ItemComponent
	{
		result = this.GetComponent<T>();
		return result != null;
	}

	/// <summary>
	/// Every component that implements the handler for T receives the command, in array order.
	/// </summary>
	public void ReceiveCommand<T>(IItemModel model, T cmd) where T : CmdMsgBase
	{
		for (int i = 0; i < this.m_Components.Length; i++)
		{
			if (this.m_Components[i] is ItemComponentInternals.ICommandHandler<T> handler)
			{
				handler.Handle(model, cmd);
			}
		}
	}

	public void RaiseEvent<T>(T evt)
	{
		for (int i = 0; i < this.m_Components.Length; i++)
		{
			if (this.m_Components[i] is ItemComponentInternals.IEventHandler<T> handler)
			{
				handler.Handle(evt);
			}
		}
	}

	public void ModelUpdate(IItemModel model, float dt)
	{
		for (int i = 0; i < this.m_Components.Length; i++)
		{
			this.m_Components[i].ModelUpdate(model, dt);
		}
	}

	public void InventoryUpdate(IInventory inventory, float dt)
	{
		for (int i = 0; i < this.m_Components.Length; i++)
		{
			this.m_Components[i].InventoryUpdate(inventory, dt);
		}
	}

	public void EquipmentUpdate(Equipment equipment, float dt)
	{
		for (int i = 0; i < this.m_Components.Length; i++)
		{
			this.m_Components[i].EquipmentUpdate(equipment, dt);
		}
	}

	public bool Dirty { get; private set; }

	public void SetDirty()
	{
		this.Dirty = true;
	}

	void CallChangedEvent()
	{
		// After RemoveAt, the i-- makes the loop revisit the index the next entry has moved into.
		for (int i = 0; i < m_ChangedList.Count; i++)
		{
			if (m_ChangedList[i] != null)
			{
				m_ChangedList[i](this);
			}
			else
			{
				m_ChangedList.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Always returns a new item, never one of the inputs. If one input is null, the result is a
	/// copy of the other. If both are null or the ids differ, it logs and returns null.
	/// </summary>
	public static Item StackItems(Item toItem, Item fromItem)
	{
		if (toItem == null && fromItem == null)
		{
			Debug.LogError("Trying to stack null");
			return null;
		}

		if (fromItem == null && toItem != null)
		{
			return toItem.CopyItem();
		}

		if (toItem == null && fromItem != null)
		{
			return fromItem.CopyItem();
		}

		if (toItem.id != fromItem.id)
		{
			Debug.LogError("Trying to stack items with different id");
			return null;
		}

		Item newItem = toItem.CopyItem();
		newItem.Count = toItem.Count + fromItem.Count;
		// A total count of zero returns before the averages, which divide by that total.
		if (newItem.Count == 0)
			return newItem;

		// For example, 3 items at health 100 plus 1 at health 20 give (300 + 20) / 4 = 80.
		newItem.health = (toItem.health * toItem.Count + fromItem.health * fromItem.Count) / (toItem.Count + fromItem.Count);
		newItem.Freshness = (toItem.Freshness * toItem.Count + fromItem.Freshness * fromItem.Count) /
		                    (toItem.Count + fromItem.Count);
		newItem.Temperature = (toItem.Temperature * toItem.Count + fromItem.Temperature * fromItem.Count) /
		                      (toItem.Count + fromItem.Count);

		return newItem;
	}

	/// <summary>
	/// Moves as many items as fit under maximumInStack. itemTo is replaced by a new merged item,
	/// while itemFrom is reduced in place and set to null once empty. For example, with max 10, a
	/// target of 7 and a source of 5, 3 move; itemTo becomes 10 and itemFrom becomes 2.
	/// </summary>
	public static void StackItemsWithLimit(ref Item itemTo, ref Item itemFrom, int maximumInStack)
	{
		if (itemTo == null || itemFrom == null || itemTo.id != itemFrom.id)
		{
			return;
		}

		int maxValueToStack = maximumInStack - itemTo.Count;
		int countToStack = itemFrom.Count > maxValueToStack ? maxValueToStack : (int)itemFrom.Count;

		Item tmpItemFrom = itemFrom.CopyItem();
		tmpItemFrom.Count = countToStack;
		itemTo = StackItems(itemTo, tmpItemFrom);

		// This is the same reference as itemFrom, so the caller's original item loses the moved
		// count.
		var newItemFrom = itemFrom;
		newItemFrom.Count -= countToStack;
		if (itemFrom.Count <= 0)
			itemFrom = null;
	}

	#region Static Wrappers
	public static bool Exist(string id)
	{
		// Loads the same shared id list that Init uses if neither has run yet.
		if (ids == null)
			ids = PrefabStorage.GetGroupIds("Items");
		return ids.Contains(id);
	}

	public static IItemModel ModelPrefab(string id)
	{
		return PrefabStorage.Get<IItemModel>(id);
	}

	public static Sprite Icon(string id)
	{
		var os = ModelPrefab(id);
		return os.Icon;
	}

	public static string Title(string id, bool toUpper = true)
	{
		// Localization keys are "Item:" + id for the title and the same plus "_Desc" for the
		// description.
		if (toUpper)
			return ("Item:" + id).T().ToUpper();
		return ("Item:" + id).T();
	}

	public static string Desc(string id, bool toUpper = false)
	{
		string desc = ("Item:" + id + "_Desc").T();
		if (toUpper)
			return desc.ToUpper();
		return desc;
	}
	#endregion

	public override string ToString()
	{
		// For example, "Axe:3:50".
		return id + ":" + Count + ":" + health;
	}
}
