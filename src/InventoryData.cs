/*
 * Holds an inventory's synchronised slot list together with a stack of items pushed out when the
 * inventory shrank. Serialize writes the slots, then that stack. Deserialize reads them in the
 * same order and reports each slot index whose content differs, which Inventory turns into
 * SlotChanged.
 */
using System;
using NetObjects;
using Transport;
using System.Linq;
using System.Collections.Generic;

public class InventoryData : NetData
{
    /// <summary>
    /// Raised once per changed slot index, after Slots has been replaced.
    /// </summary>
    public event Action<int> OnDeserializationChange = (a) => { };

    public List<Item> Slots = new List<Item>();

    /// <summary>
    /// Items from slots removed by shrinking; the last one pushed is restored first.
    /// </summary>
    Stack<Item> m_ExtraItems = new Stack<Item>();

    public override NetDataType DataType { get { return NetDataType.Inventory; } }

    /// <summary>
    /// Growing first refills from the extra stack, then pads with null; shrinking pushes the
    /// non-null items from the removed tail. Shrinking [A,B,C,D] to 2 pushes D, then C; growing
    /// back to 4 pops C into slot 2 and D into slot 3, which restores the layout.
    /// </summary>
    public void ChangeSize(int newSize)
    {
        for (int i = Slots.Count; i < newSize; i++)
        {
            if (m_ExtraItems.Count > 0)
                Slots.Add(m_ExtraItems.Pop());
            else
                Slots.Add(null);
        }
        for (int i = Slots.Count - 1; i >= newSize; i--)
        {
            var item = Slots[i];
            Slots.RemoveAt(i);
            if (item != null)
                m_ExtraItems.Push(item);
        }
    }
    /// <summary>
    /// Old inventory data deserializer
    /// </summary>
    /// <param name="reader"></param>
    public void ConvertOldSave(System.IO.BinaryReader reader)
    {
        Slots = new List<Item>();
        // Old layout: an Int32 slot count, then for each slot a presence flag, followed by the
        // item when the flag is set.
        var slotCount = reader.ReadInt32();
        for (int i = 0; i < slotCount; i++)
        {
            // if we have item
            if (reader.ReadBoolean())
                Slots.Add(new Item(reader));
            else
                Slots.Add(null);
        }
    }

    public override void Serialize(NetworkWriter writer)
    {
        // Both lists are written with the clean flag set to true.
        SerializeItems(writer, Slots, true);
        SerializeStack<Item>(writer, m_ExtraItems, (w, i) => i.Serialize(w, true));
    }

    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        var newSlots = new List<Item>();
        var diffSlotIds = new List<int>();

        // Compares each incoming slot with the current one at the same index; a new index, a
        // null/non-null flip or an unequal item is recorded as changed.
        int currentSlot = 0;
        foreach (var item in DeserializeItems(reader, formatVersion))
        {
            newSlots.Add(item);

            if (Slots.Count <= currentSlot)
                diffSlotIds.Add(currentSlot);
            else if (Slots[currentSlot] == null && newSlots[currentSlot] != null)
                diffSlotIds.Add(currentSlot);
            else if (Slots[currentSlot] != null && newSlots[currentSlot] == null)
                diffSlotIds.Add(currentSlot);
            else if (Slots[currentSlot] != null && !Slots[currentSlot].Equals(newSlots[currentSlot]))
                diffSlotIds.Add(currentSlot);

            currentSlot++;
        }

        // Indices past the new length have disappeared, so they count as changed too.
        for (int i = newSlots.Count; i < Slots.Count; i++)
            diffSlotIds.Add(i);

        m_ExtraItems = DeserializeStack<Item>(
            reader, (r) => new Item(r, formatVersion));

        // Slots is swapped only after the whole payload has been read, so event handlers see the
        // complete new state.
        Slots = newSlots;

        foreach (var id in diffSlotIds)
            OnDeserializationChange(id);
    }

    public static void SerializeItems(NetworkWriter writer, List<Item> items, bool clean = false)
    {
        SerializeList<Item>(writer, items, MakeNullableSerializer<Item>((w, i) => i.Serialize(w, clean)));
    }

    public static IEnumerable<Item> DeserializeItems(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        return DeserializeList<Item>(reader, MakeNullableDeserializer(r => new Item(r, formatVersion)));
    }
    
}
