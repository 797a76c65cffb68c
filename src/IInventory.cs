using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Enumerable over Item, so foreach walks the inventory's contents.
/// </summary>
public interface IInventory : IEnumerable<Item>, IEnumerable
{
	IObjectModel Model { get; }

	bool HasAuthority { get; }

	KeyValueStorage.UID UID { get; }

	/// <summary>
	/// Параметр событий - индекс слота, значение которого изменилось. Если индекс равен -1, то произошли множественные изменения и все слоты необходимо перепроверить.
	/// </summary>
	event Action<int> SlotChanged;

	/// <summary>
	/// Raised when Size changes. Changes to slot contents go through SlotChanged instead.
	/// </summary>
	event Action SizeChanged;

	int Size { get; }

	int CountTotal(string itemId);

	Item GetItem(int slot);

	int FindSlot(Func<Item, bool> filter);

	int GetIncompleteSlot(string itemId);

	int GetEmptySlot();

	int IndexOf(Item item);

	/// <summary>
	/// Добавить итем в инвентарь
	/// </summary>
	/// <param name="items"> Итем для добавления </param>
	void AuthAdd(params Item[] items);

	/// <summary>
	/// With a single argument the compiler picks this overload over the params one, so the returned
	/// value is available.
	/// </summary>
	int AuthAdd(Item item);

	/// <summary>
	/// Добавить итемы в инвнетарь
	/// </summary>
	/// <param name="item"> Итем для добавления </param>
	/// <param name="exceptSlots">Запретить добавление в перечисленные слоты</param>
	/// <returns> Индекс слота, если добавление произошло успешно</returns>
	int AuthAddWithConstraints(Item item, List<int> exceptSlots);

	int AuthRemove(string itemId, int count = 1);

	void AuthChangeSize(int newSize);

	Item AuthRemoveFullSlot(string itemId);

	Item AuthRemoveFullSlot(int slot);

	Item AuthRemoveSingleSlot(string itemId, int count = 1);

	Item AuthRemoveSingleSlot(int slot, int count = 1);

	bool AuthPut(Item item, int slot);

	bool AuthSwapSlots(int slotA, int slotB);
}
