/*
 * Holds a networked list of item slots for a game object and offers stacking, placing, removing
 * and popping operations on it. Every mutating Auth method needs authority; it edits Data.Slots,
 * calls SetDirty so the data gets synchronised, and raises SlotChanged for each slot it touched.
 * On clients the same SlotChanged comes from InventoryData's deserialization diff, which OnInit
 * wires up. The network commands registered in OnInit call AuthAdd or AuthRemove, and whatever
 * does not fit is thrown back into the world. The non-generic subclass adds enumeration over the
 * slots and holds the owning Player.
 */
using System;
using Transport;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KeyValueStorage;
using NetObjects;
using NewNetMsg;

/// <summary>
/// Concrete inventory over InventoryData; enumerating it yields every slot in order, including null
/// entries for empty slots.
/// </summary>
public class Inventory : Inventory<InventoryData>, IInventory, IEnumerable<Item>, IEnumerable
{
    public IEnumerator<Item> GetEnumerator()
    {
        return Data.Slots.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Data.Slots.GetEnumerator();
    }

    /// <summary>
    /// The player stored here is what Player returns, so GetMaxAmount calls and the recipe lookup
    /// in GetBestSlotWithReplace receive it.
    /// </summary>
    public void SetPlayer(Player player)
    {
       p = player;
    }

    /// <summary>
    /// List.IndexOf matches by Item.Equals rather than by reference; -1 when no slot matches.
    /// </summary>
    public int IndexOf(Item item) 
    {
        return Data.Slots.IndexOf(item);
    }
}

/// <summary>
/// Generic base holding the slot logic; T supplies the synchronised data and must be InventoryData
/// or a subclass.
/// </summary>
[DisallowMultipleComponent]
public class Inventory<T> : NetBehaviour<T> where T : InventoryData, new()
{
    /// <summary>
    /// Raised with a slot index for local Auth edits and for remote updates alike; the empty
    /// default handlers let these events be invoked without null checks.
    /// </summary>
    public event Action<int> SlotChanged = (a) => { };
    public event Action SizeChanged = () => { };
    public event Action<Item> ResourceEaten = (a) => { };
    /// <summary>
    /// Reused buffer for OnUpdate, so item updates can alter Data.Slots while the snapshot is being
    /// iterated.
    /// </summary>
    private readonly List<Item> m_InventoryCopy = new List<Item>();

    private IObjectModel m_Model;
    public IObjectModel Model
    {
        get
        {
            // The cast makes the test use Unity's overloaded null check, so a destroyed model is
            // looked up again instead of being returned.
            if ((Behaviour)m_Model != null)
                return m_Model;
            return m_Model = ComponentHelper.FindInterfaceInGameObject<IObjectModel>(gameObject, ComponentHelper.SeekPriority.ParentFirst);
        }
    }

    protected Player p;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        // Forwards slot indices reported by InventoryData.Deserialize, so listeners on clients
        // also get SlotChanged.
        Data.OnDeserializationChange += (i) => SlotChanged(i);

        // Commands arriving for this object are dispatched to the handler methods at the end of
        // the class.
        Identity.RegisterCommandHandler<InvEatResourceCmd>(CmdEatResource);
        Identity.RegisterCommandHandler<InvAddScrapCmd>(CmdAddScrap);
        Identity.RegisterCommandHandler<InvAddOrThrowCmd>(AddOrThrowHandler);
        Identity.RegisterCommandHandler<InvRemoveItemCmd>(RemoveItemHandler);
    }

    public override string DebugInfo
    {
        get
        {
            // Lists each slot as its index and item text, with "null" for empty slots.
            var builder = new StringBuilder();

            for (int i = 0; i < Data.Slots.Count; i++)
            {
                var v = Data.Slots[i];
                builder.AppendFormat(" {0}: {1}\n", i, v != null ? v.ToString() : "null");
            }
            return base.DebugInfo + "\nSlots:\n" + builder;
        }
    }
    public virtual Player Player => p;

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Only the authority ticks items; the cast succeeds only for subclasses that implement
        // IInventory, such as Inventory, and otherwise nothing runs.
        if (HasAuthority)
        {
            IInventory inventory = this as IInventory;

            if (inventory != null)
            {
                // Take a snapshot first: an item's update may assign into Data.Slots, which would
                // invalidate a foreach over the live list.
                m_InventoryCopy.Clear();
                m_InventoryCopy.AddRange(Data.Slots);

                foreach (var item in m_InventoryCopy)
                {
                    if (item != null)
                    {
                        item.InventoryUpdate(inventory, Time.deltaTime);
                        // Any item reporting Dirty marks the whole inventory for synchronisation.
                        if (item.Dirty)
                            SetDirty();
                    }
                }
            }
        }
    }

    public bool Contains(string itemId)
    {
        return Data.Slots.Exists(x => x != null && x.id == itemId);
    }

    public bool HasSlot(int slot)
    {
        // True for 0 through Count - 1; with no slots nothing qualifies.
        return slot >= 0 && slot <= Data.Slots.Count - 1;
    }

    /// <summary>
    /// Returns the first index whose entry passes filter, or -1; filter receives null for empty
    /// slots and has to handle it.
    /// </summary>
    public int FindSlot(Func<Item, bool> filter)
    {
        for (var i = 0; i < Data.Slots.Count; i++)
        {
            var slot = Data.Slots[i];
            if (filter(slot))
            {
                return i;
            }
        }

        return -1;
    }

	/// <summary>
	/// Same as FindSlot but scans from the last slot, so it returns the highest matching index.
	/// </summary>
	public int FindLastSlot(Func<Item, bool> filter)
    {
        for (var i = Data.Slots.Count - 1; i >= 0; i--)
        {
            var slot = Data.Slots[i];
            if (filter(slot))
            {
                return i;
            }
        }
        
        return -1;
    }

    public Item GetItem(int slot)
    {
        if (!HasSlot(slot))
            return null;
        return Data.Slots[slot];
    }

    public int Size { get { return Data.Slots.Count; } }

    public int GetEmptySlot()
    {
        // Index of the first null slot, or -1 when every slot is occupied.
        return Data.Slots.FindIndex(c => c == null);
    }

    /// <summary>
    /// Like GetEmptySlot but skips any index listed in exceptSlots; exceptSlots must not be null.
    /// </summary>
    public int GetEmptySlotWithConstraints(List<int> exceptSlots)
    {
        for (var i = 0; i < Data.Slots.Count; i++)
        {
            var slot = Data.Slots[i];
            if (slot == null && !exceptSlots.Contains(i))
            {
                return i;
            }
        }

        return -1;
    }
    /// <summary>
    /// Among slots holding itemId below their max amount for Player, picks the one with the
    /// smallest count; ties keep the earlier slot because the comparison is strict. For counts 5,
    /// 3, 3 with max 10 it returns 1. Returns -1 when every stack of that id is full or none
    /// exists.
    /// </summary>
    public int GetIncompleteSlot(string itemId)
    {
        int result = -1;
        for (int i = 0; i < Data.Slots.Count; i++)
        {
            if (Data.Slots[i] != null && Data.Slots[i].id == itemId && Data.Slots[i].Count < Data.Slots[i].GetMaxAmount(Player))
            {
                if (result == -1 || Data.Slots[result].Count > Data.Slots[i].Count)
                    result = i;
            }
        }
        return result;
    }

    /// <summary>
    /// Same selection as GetIncompleteSlot, ignoring the indices in exceptSlots.
    /// </summary>
    public int GetIncompleteSlotWithConstraints(string itemId, List<int> exceptSlots)
    {
        int result = -1;
        for (var i = 0; i < Data.Slots.Count; i++)
        {
            var isAvaliable = !exceptSlots.Contains(i);

            if (isAvaliable && Data.Slots[i] != null && Data.Slots[i].id == itemId && Data.Slots[i].Count < Data.Slots[i].GetMaxAmount(Player))
            {
                if (result == -1 || Data.Slots[result].Count > Data.Slots[i].Count)
                    result = i;
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the smallest incomplete stack only when the whole item fits into it, and otherwise
    /// falls back to the first empty slot. With a stack of 8, max 10 and an incoming 3, 8 + 3 &gt;
    /// 10, so an empty slot is returned, or -1 if there is none.
    /// </summary>
    public int GetBestSlot(Item item)
    {
        if (item == null)
            return -1;

        var incompleteSlotIndex = GetIncompleteSlot(item.id);

        if (incompleteSlotIndex == -1 || Data.Slots[incompleteSlotIndex].Count + item.Count > item.GetMaxAmount(Player))
            return GetEmptySlot();
        return incompleteSlotIndex;
    }

    /// <summary>
    /// Returns -1 unless Player's craft system has a recipe for item.id. With a recipe, it returns
    /// the first slot of Player.Inventory holding an ingredient whose first stack is no larger than
    /// that ingredient's BaseCount while the total held across all slots reaches it.
    /// </summary>
    public int GetBestSlotWithReplace(Item item)
    {
        if (item == null)
            return -1;

        var bestSlot = -1;
        if (Player.CraftSystem.GetReciept(item.id) != null)
        {
            int currentSlotId = 0;

            // Each ingredient becomes a pair of an Item of count 1 and its BaseCount.
            var itemRecipeIds = Player.CraftSystem.GetReciept(item.id).Ingredients
                .Select(a => new KeyValuePair<Item, int>(new Item(a.Id, 1), a.BaseCount)).ToList();

            // Pairs every slot with its index and count, then drops empty ones. The counter
            // advances for null slots too, so indices match positions. Slots beyond this
            // inventory's Size become default pairs and are dropped as well.
            var playerItemsIDS = Player.Inventory
                .Select(Item => 
                {
                    if (currentSlotId < Size)
                        return new KeyValuePair<int, KeyValuePair<Item, int>>(currentSlotId++, new KeyValuePair<Item, int>(Item, Item == null ? 0 : (int)Item.Count));
                    return default(KeyValuePair<int, KeyValuePair<Item, int>>);
                })
                .Where(kvp => kvp.Value.Key != null).ToList();

            // Total count per item id across all occupied slots.
            var countByType = new Dictionary<string, int>();

            foreach (var kvp in playerItemsIDS)
            {
                var itemId = kvp.Value.Key.id;
                var count = kvp.Value.Value;
                if (countByType.ContainsKey(itemId))
                {
                    countByType[itemId] += count;
                }
                else
                {
                    countByType[itemId] = count;
                }
            }

            var result = itemRecipeIds.FirstOrDefault(i =>
            {
                // currentCount is the first occupied slot holding this ingredient; a default pair
                // with a null Key means there is none.
                var currentCount = playerItemsIDS
                    .Select(a => a.Value)
                    .FirstOrDefault(p => p.Key.id == i.Key.id);

                return currentCount.Key != null && currentCount.Value <= i.Value && countByType.ContainsKey(i.Key.id) && countByType[i.Key.id] >= i.Value;
            });

            // FirstOrDefault yields a default pair when no ingredient qualifies, so this detects
            // the no-match case.
            if (result.Equals(default(KeyValuePair<Item, int>)))
            {
                return -1;
            }

            // Selects the first occupied slot holding the chosen ingredient and returns its slot
            // index.
            bestSlot = playerItemsIDS
                .First(a => a.Value.Key.id == result.Key.id && a.Value.Value <= countByType[result.Key.id] && a.Key < Size).Key;
        }

        return bestSlot;
    }

    /// <summary>
    /// Dead models accept nothing and quest items always fit. Otherwise there must be a stacking or
    /// empty slot, or a qualifying ingredient slot from GetBestSlotWithReplace.
    /// </summary>
    public bool CanFitAll(Item item)
    {
        if (Model.Dead)
            return false;
        if (item.type == ItemType.Quest)
            return true;
        return GetBestSlot(item) != -1 || GetBestSlotWithReplace(item) != -1;
    }

    /// <summary>
    /// Sums Count over every stack of itemId; 0 when none exists.
    /// </summary>
    public int CountTotal(string itemId)
    {
        return Data.Slots.Where(s => s != null && s.id == itemId).Aggregate(0, (count, item) => count + item.Count);
    }

    /// <summary>
    /// Grows by exactly one slot through the authority-checked path.
    /// </summary>
    public void AuthIncrementSize()
    {
        AuthChangeSize(Size + 1);
    }

    /// <summary>
    /// Shrinking keeps removed items in InventoryData's extra stack rather than discarding them;
    /// SizeChanged fires before SetDirty.
    /// </summary>
    public void AuthChangeSize(int newSize)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't change size without authority!");
            return;
        }

        Data.ChangeSize(newSize);
        SizeChanged();
        SetDirty();
    }

    /// <summary>
    /// Adds each non-null item in turn and ignores the leftover amounts returned by the single-item
    /// overload.
    /// </summary>
    public virtual void AuthAdd(params Item[] items)
    {

        foreach (var item in items)
            if (item != null)
                AuthAdd(item);
    }

    /// <summary>
    /// Returns uncollected amount
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public virtual int AuthAdd(Item item)
    {
        // Without authority, or while the model is dead, nothing is added and the whole count
        // comes back as uncollected.
        if (!HasAuthority)
        {
            Debug.LogError("Can't add item without authority");
            return item.Count;
        }
        if ((Behaviour)Model != null && Model.Dead)
            return item.Count;

        int itemCount = item.Count;
        var changedSlots = new List<int>();
        // Each pass tops up the smallest incomplete stack, or else seeds the first empty slot,
        // until the amount is spent or no slot is left. With 25 incoming, max 10 and one stack of
        // 7: 3 top it up, then 10, 10 and 2 go into three empty slots, and 0 is returned.
        while (itemCount > 0)
        {
            var index = GetIncompleteSlot(item.id);
            if (index < 0)
            {
                index = GetEmptySlot();
                if (index < 0)
                {
                    break;
                }

                // The seeded zero-count copy is the stack that StackItems merges into below.
                Data.Slots[index] = item.CopyItem();
                Data.Slots[index].Count = 0;
            }

            var canAdd = Data.Slots[index].GetMaxAmount(Player) - Data.Slots[index].Count;
            var toAdd = itemCount > canAdd ? canAdd : itemCount;
            itemCount -= toAdd;

            Item temp = item.CopyItem();
            temp.Count = toAdd;
            // The slot receives the StackItems result; the incoming item itself is never stored,
            // only copies of it.
            Data.Slots[index] = Item.StackItems(Data.Slots[index], temp);

            changedSlots.Add(index);
        }

        // Events fire only after all slots are written, so handlers see the final state.
        if (changedSlots.Count > 0)
            SetDirty();

        foreach (var slot in changedSlots)
            SlotChanged(slot);

        return itemCount;
    }

    /// <summary>
    /// Estimates the leftover without changing anything: free room in stacks with the same id and a
    /// full max amount per empty slot are subtracted, and the result is clamped at 0. For 30 with
    /// max 10, one matching stack of 4 and two empty slots: 30 - 6 - 10 - 10 = 4.
    /// </summary>
    public int CalcItemCountAfterAdd(Item item) 
    {
        int itemCount = item.Count;
        for (int i = 0; i < Data.Slots.Count;i++) 
        {
            if (Data.Slots[i] != null)
            {
                if (Data.Slots[i].id == item.id) 
                    itemCount -= Data.Slots[i].GetMaxAmount(Player) - Data.Slots[i].Count;
            }
            else
            {
                itemCount -= item.GetMaxAmount(Player);
            }
        }
        return Mathf.Max(0, itemCount);
    }

    /// <summary>
    /// Returns uncollected amount
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public virtual int AuthAddWithConstraints(Item item, List<int> exceptSlots)
    {
        // Same algorithm as AuthAdd, but slots listed in exceptSlots are skipped for both topping
        // up and seeding.
        if (!HasAuthority)
        {
            Debug.LogError("Can't add item without authority");
            return item.Count;
        }
        if ((Behaviour)Model != null && Model.Dead)
            return item.Count;

        int itemCount = item.Count;
        var changedSlots = new List<int>();
        while (itemCount > 0)
        {
            var index = GetIncompleteSlotWithConstraints(item.id, exceptSlots);
            if (index < 0)
            {
                index = GetEmptySlotWithConstraints(exceptSlots);
                if (index < 0)
                {
                    break;
                }

                Data.Slots[index] = item.CopyItem();
                Data.Slots[index].Count = 0;
            }

            var canAdd = Data.Slots[index].GetMaxAmount(Player) - Data.Slots[index].Count;
            var toAdd = itemCount > canAdd ? canAdd : itemCount;
            itemCount -= toAdd;

            Item temp = item.CopyItem();
            temp.Count = toAdd;
            Data.Slots[index] = Item.StackItems(Data.Slots[index], temp);

            changedSlots.Add(index);
        }

        if (changedSlots.Count > 0)
            SetDirty();

        foreach (var slot in changedSlots)
            SlotChanged(slot);

        return itemCount;
    }

    /// <summary>
    /// Places item into one given slot without splitting. An empty slot takes the item object
    /// itself. An occupied slot must hold the same id and have room for the whole count; otherwise
    /// false is returned and nothing changes.
    /// </summary>
    public virtual bool AuthPut(Item item, int slot)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't put item without authority!");
            return false;
        }

        if (item == null || item.Count == 0)
            return false;

        if (slot > Size - 1 && !CanFitAll(item))
            return false;

        if (Data.Slots[slot] == null)
        {
            Data.Slots[slot] = item;
        }
        else
        {
            if (Data.Slots[slot].id != item.id)
                return false;

            if (Data.Slots[slot].Count + item.Count > item.GetMaxAmount(Player))
                return false;

            Data.Slots[slot] = Item.StackItems(Data.Slots[slot], item);
        }

        SlotChanged(slot);
        SetDirty();

        return true;
    }

    /// <summary>
    /// Removes the first stack of itemId whole; null when no slot holds it.
    /// </summary>
    public Item AuthRemoveFullSlot(string itemId)
    {
        var index = Data.Slots.FindIndex(x => x != null && x.id == itemId);
        if (index < 0)
            return null;
        return AuthRemoveFullSlot(index);
    }

    /// <summary>
    /// Asks for exactly the stack's count, so the stored object itself is returned and the slot is
    /// emptied.
    /// </summary>
    public Item AuthRemoveFullSlot(int slot)
    {
        var item = Data.Slots[slot];

        if (item == null)
            return null;

        return AuthRemoveSingleSlot(slot, item.Count);
    }

    /// <summary>
    /// Both stacks are lifted out first, so each put targets an empty slot and the id and capacity
    /// checks do not apply. Every removal and put raises its own SlotChanged.
    /// </summary>
    public bool AuthSwapSlots(int slotA, int slotB)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't swap items without authority!");
            return false;
        }

        var itemA = AuthRemoveFullSlot(slotA);
        var itemB = AuthRemoveFullSlot(slotB);

        if (itemB != null)
            AuthPut(itemB, slotA);

        if (itemA != null)
            AuthPut(itemA, slotB);

        return true;
    }

    /// <summary>
    /// Unlike the full-slot overload, this picks the last stack of itemId.
    /// </summary>
    public Item AuthRemoveSingleSlot(string itemId, int count = 1)
    {
        var index = Data.Slots.FindLastIndex(x => x != null && x.id == itemId);
        if (index < 0)
            return null;
        return AuthRemoveSingleSlot(index, count);
    }

    /// <summary>
    /// Taking at least the stack's count returns the stored object and empties the slot. Taking
    /// less returns a copy carrying count and leaves the rest: a stack of 5 with count 2 yields a
    /// copy of 2 and keeps 3.
    /// </summary>
    public virtual Item AuthRemoveSingleSlot(int slot, int count = 1)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't pop without authority!");
            return null;
        }

        if (Data.Slots[slot] == null)
        {
            return null;
        }

        Item result;

        if (Data.Slots[slot].Count <= count)
        {
            result = Data.Slots[slot];
            Data.Slots[slot] = null;
        }
        else
        {
            result = Data.Slots[slot].CopyItem();
            result.Count = count;

            Data.Slots[slot].Count -= count;
        }

        SetDirty();

        SlotChanged(slot);

        return result;
    }


    /// <summary>
    /// Returns the amount that could not be removed, or 0 on full success.
    /// </summary>
    public virtual int AuthRemove(string itemId, int count = 1)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't remove without authority!");
            return count;
        }

        if (string.IsNullOrEmpty(itemId))
        {
            Debug.LogError("Invalid item id: " + itemId);
            return count;
        }

        var changedSlots = new List<int>();
        // Always drains the smallest remaining stack of itemId first. Removing 5 from stacks of 3
        // and 8: 3 - 5 = -2 clears that slot and leaves 2 to remove, then the 8 drops to 6 and
        // count becomes 0.
        while (count > 0)
        {
            var notNullItem = Data.Slots.Where(s => s != null);
            var firstItem = notNullItem.Where(s => s.id == itemId).OrderBy(s => (int)s.Count).FirstOrDefault();
            // The chosen stack is located again with LastIndexOf, which compares using
            // Item.Equals.
            var index = firstItem != null ? Data.Slots.LastIndexOf(firstItem) : -1;

            if (index < 0)
            {
                break;
            }

            changedSlots.Add(index);

            Data.Slots[index].Count -= count;

            if (Data.Slots[index].Count <= 0)
            {
                // A negative count after the subtraction is the shortfall still to remove.
                count = -Data.Slots[index].Count;
                Data.Slots[index] = null;
            }
            else
            {
                count = 0;
            }
        }

        // SetDirty runs even when nothing matched.
        SetDirty();
        
        foreach (var slot in changedSlots)
            SlotChanged(slot);

        return count;
    }

    public List<Item> AuthPopAll()
    {
        return AuthPopFilter(null);
    }

    /// <summary>
    /// Empties every slot whose item passes filter, or every slot for a null filter, and returns
    /// the removed objects themselves in slot order.
    /// </summary>
    public List<Item> AuthPopFilter(Func<Item, bool> filter)
    {
        List<Item> result = new List<Item>();

        if (!HasAuthority)
        {
            Debug.LogError("Trying to pop without authority!");
            return result;
        }

        var changedSlots = new List<int>();
        for (int i = 0; i < Data.Slots.Count; i++)
        {
            if (Data.Slots[i] != null)
            {
                if (filter == null || filter(Data.Slots[i]))
                {
                    result.Add(Data.Slots[i]);
                    Data.Slots[i] = null;
                    changedSlots.Add(i);
                }
            }
        }

        SetDirty();

        foreach (var slot in changedSlots)
            SlotChanged(slot);

        return result;
    }

    /// <summary>
    /// Removes up to the item's count across stacks; any shortfall is ignored.
    /// </summary>
    void RemoveItemHandler(InvRemoveItemCmd cmd)
    {
        if (cmd.Item != null)
            AuthRemove(cmd.Item.id, cmd.Item.Count);
    }

    /// <summary>
    /// Whatever AuthAdd could not store is thrown as loot at the drop position; the command's item
    /// count is first overwritten with that leftover.
    /// </summary>
    void AddOrThrowHandler(InvAddOrThrowCmd cmd)
    {
        int uncollectedAmount = AuthAdd(cmd.Item);
        if (uncollectedAmount != 0)
        {
            cmd.Item.Count = uncollectedAmount;
            ItemModel<ItemModelData>.ThrowLoot(Locator.ObjectCreator, cmd.Item, cmd.DropPosition, UID);
        }
    }

    /// <summary>
    /// ResourceEaten receives the amount actually stored, or null if nothing was stored. Any
    /// leftover goes back to the source resource through ThrowInStacks, and in that case
    /// ResourceEaten(null) is raised again.
    /// </summary>
    void CmdEatResource(InvEatResourceCmd cmd)
    {
        int uncollectedAmount = AuthAdd(new Item(cmd.ResourceType.ToString(), cmd.Extracted));

        if (cmd.Extracted - uncollectedAmount <= 0)
            ResourceEaten(null);
        else
            ResourceEaten(new Item(cmd.ResourceType.ToString(), cmd.Extracted - uncollectedAmount));

        if (uncollectedAmount != 0)
        {
            var baseresource = Locator.ObjectCreator.Get<IBaseResource>(cmd.Source);
            if (baseresource != null)
            {
                baseresource.ThrowInStacks(uncollectedAmount);
            }
            else
            {
                Debug.LogWarning("Couldn't find base resource with UID " + cmd.Source);
            }
            ResourceEaten(null);
        }
    }

    /// <summary>
    /// Same flow as CmdEatResource but for Scrap; the leftover is thrown as a physical item at the
    /// command's position with its throw force.
    /// </summary>
    void CmdAddScrap(InvAddScrapCmd cmd)
    {
        int uncollectedAmount = AuthAdd(new Item("Scrap", cmd.ScrapCount));

        if (cmd.ScrapCount - uncollectedAmount <= 0)
            ResourceEaten(null);
        else
            ResourceEaten(new Item("Scrap", cmd.ScrapCount - uncollectedAmount));

        if (uncollectedAmount != 0)
        {
            ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, new Item("Scrap", uncollectedAmount), cmd.ThrowPosition, Quaternion.identity, UID, false, cmd.ThrowForce);
            ResourceEaten(null);
        }
    }
}
