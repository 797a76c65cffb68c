/*
 * Contract for an inventory view that enumerates its InventorySlotUI slots and raises drag,
 * activation and modifier-submit events. It moves Item values through Auth-prefixed calls, with
 * CanPut and GetItem as queries beside them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrandNewUI
{
	public interface IInventoryUI : IEnumerable<InventorySlotUI>, IEnumerable
	{
		UID UID { get; }

		Transform Transform { get; }

		bool IsInventoryAccessible { get; }

		event Action<IInventoryUI, InventorySlotUI, PointerEventData> DragBegan;

		/// <summary>
		/// Unlike DragBegan and DragEnded, this event carries no IInventoryUI argument.
		/// </summary>
		event Action<InventorySlotUI, PointerEventData> Dragged;

		event Action<IInventoryUI, InventorySlotUI, PointerEventData> DragEnded;

		event Action<IInventoryUI, bool> Activated;

		event Action<IInventoryUI, InventorySlotUI> ShiftSubmited;

		event Action<IInventoryUI, InventorySlotUI> CtrlSubmited;

		Item AuthPopItem(InventorySlotUI slot);

		bool AuthPutItem(InventorySlotUI slot, Item item);

		/// <summary>
		/// This overload takes no slot, so the implementation picks where the item goes; it returns
		/// an int rather than a bool.
		/// </summary>
		int AuthPutItem(Item item);

		bool CanPut(InventorySlotUI slot, Item item);

		Item GetItem(InventorySlotUI slot);

		void ActivateInteractable(bool activate);

		void ActivateInteractable(InventorySlotUI slot, bool activate);
	}
}
