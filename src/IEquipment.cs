/*
 * Equipment contract with first and second weapon slots, the equipped weapon and its slot type,
 * and lookup, pop and equip of items by ItemType.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IEquipment
{
	Item EquippedWeapon { get; }

	Item FirstWeapon { get; }

	Item SecondWeapon { get; }

	Weapon WeaponData { get; }

	DoubleSlotType EquippedWeaponType { get; }

	IEnumerable<Item> AuthPopAllItems();

	/// <summary>
	/// When specificSlot keeps its default of DoubleSlotType.None, no First or Second slot is
	/// named; AuthEquip and GetItem share the same default.
	/// </summary>
	Item AuthPop(ItemType type, DoubleSlotType specificSlot = DoubleSlotType.None);

	bool AuthEquip(Item item, DoubleSlotType specificSlot = DoubleSlotType.None);

	bool AuthEquipFromInventoryById(string itemID);

	void AuthSwitchWeapon();

	Item GetItem(ItemType type, DoubleSlotType specificSlot = DoubleSlotType.None);

	IEnumerable<Item> GetAllItems();

	bool CanEquip(Item item);

	void SetWeaponShown(bool shown);
}
