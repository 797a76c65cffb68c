/*
 * Keeps a flashlight's charge in the item's health and drains it whenever the light is equipped or
 * lying in the world. At zero, the item is swapped for a "FlashlightOff" item in the same slot, or
 * at the same position and rotation. It serializes nothing of its own.
 */
using System;
using Transport;
using UnityEngine;

[Serializable]
public class FlashlightItemComponent : ItemComponent
{
	[SerializeField]
	private float m_ChargeSeconds = 10f;

	public override void Serialize(NetworkWriter writer)
	{
	}

	public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
	}

	private float ChargeLeft
	{
		get
		{
			return Item.health;
		}
		set
		{
			Item.health = value;
		}
	}

	public override ItemComponentInternals.ItemComponentType Type
	{
		get
		{
			return ItemComponentInternals.ItemComponentType.Flashlight;
		}
	}

	public override void EquipmentUpdate(Equipment equipment, float dt)
	{
		// The slot is read before the charge drops, as an empty item leaves its slot at once.
		DoubleSlotType itemSpecificSlot = equipment.GetItemSpecificSlot(Item);
		if (ChargeLeft > 0f)
		{
			// A full charge lasts m_ChargeSeconds. With healthMax 100 and 10 seconds, it drops 10
			// per second and is clamped at 0.
			ChargeLeft = Mathf.Max(0f, ChargeLeft - Item.healthMax / m_ChargeSeconds * dt);
			SetDirty();
			OnChanged();
		}
		if (ChargeLeft == 0f)
		{
			equipment.AuthPop(Item.type, itemSpecificSlot);
			Item flashlightWithNoCharge = new Item("FlashlightOff", 1);
			equipment.AuthEquip(flashlightWithNoCharge, itemSpecificSlot);
		}
	}

	public override void ModelUpdate(IItemModel model, float dt)
	{
		if (ChargeLeft > 0f)
		{
			ChargeLeft = Mathf.Max(0f, ChargeLeft - Item.healthMax / m_ChargeSeconds * dt);
			SetDirty();
			OnChanged();
		}
		if (ChargeLeft == 0f)
		{
			model.Locator.ObjectCreator.RequestCreateWithPosition("FlashlightOff", model.Position, model.Rotation);
			// The spent object is removed at once, after its replacement has been requested.
			model.Identity.Remove(0f);
		}
	}
}
