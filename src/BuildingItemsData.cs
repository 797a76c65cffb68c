/*
 * Holds a building's list of items. It writes and reads them through the shared inventory item
 * routines, and exposes them as an enumerable sequence.
 */
using System.Collections;
using System.Collections.Generic;
using Transport;
using ItemWithQuantity = Item;

public class BuildingItemsData : IEnumerable<ItemWithQuantity> {

    List<ItemWithQuantity> m_Slots;

    public BuildingItemsData() {
        m_Slots = new List<ItemWithQuantity>();
    }

    public BuildingItemsData(IEnumerable<ItemWithQuantity> items) {
        // The list constructor copies the incoming items, so later changes to the source sequence
        // do not reach this list.
        m_Slots = new List<ItemWithQuantity>(items);
    }

    public void Serialize(NetworkWriter writer) {
        InventoryData.SerializeItems(writer, m_Slots, false);
    }

    public void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) {
        // A fresh list replaces the old one, so reading the same object twice never appends
        // duplicates.
        m_Slots = new List<ItemWithQuantity>();
        foreach (var item in InventoryData.DeserializeItems(reader, formatVersion)) {
            m_Slots.Add(item);
        }
    }

    /// <summary>
    /// Wherever building items are expected, an Inventory can be passed directly; its items are
    /// copied at conversion time.
    /// </summary>
    public static implicit operator BuildingItemsData(Inventory inventory) {
        return new BuildingItemsData(inventory);
    }

    public IEnumerator<ItemWithQuantity> GetEnumerator() {
        return ((IEnumerable<ItemWithQuantity>)m_Slots).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return ((IEnumerable<ItemWithQuantity>)m_Slots).GetEnumerator();
    }

    public void Clear() {
        m_Slots.Clear();
    }
}
