/*
 * Base class for the data components attached to an Item; each subclass supplies its type id and
 * the payload that Item writes inside its size-prefixed record.
 */
using System;
using KeyValueStorage;
using Transport;

[Serializable]
public abstract class ItemComponent
{
	public abstract ItemComponentInternals.ItemComponentType Type { get; }

	public abstract void Serialize(NetworkWriter writer);

	public abstract void Deserialize(NetworkReader reader, FormatVersion formatVersion);

	public Item Item { get; private set; }

	public virtual ItemComponent Clone()
	{
		// The copy is detached from any item; Init must attach it before OnChanged or SetDirty is
		// used, since both go through Item.
		ItemComponent clone = (ItemComponent)this.MemberwiseClone();
		clone.Item = null;
		return clone;
	}

	protected virtual void OnChanged()
	{
		((IItemInternal)this.Item).OnChanged();
	}

	protected void SetDirty()
	{
		this.Item.SetDirty();
	}

	public virtual void Init(Item item)
	{
		this.Item = item;
	}

	public virtual void ModelUpdate(IItemModel model, float dt)
	{
	}

	public virtual void InventoryUpdate(IInventory inventory, float dt)
	{
	}

	public virtual void EquipmentUpdate(Equipment equipment, float dt)
	{
	}
}
