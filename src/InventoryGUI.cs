/*
 * Draws an immediate-mode strip of inventory slot buttons along the bottom of the screen, for the
 * object that has authority. Each button shows the item id and count. Clicking one makes it the
 * active slot and has the Player use it. InventoryGUIData is the matching network data and carries
 * no payload.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Inventory))]
public class InventoryGUI : NetObjects.NetBehaviour<InventoryGUIData>
{
    [SerializeField] private bool m_Show = true;

    private IPlayerInventory m_Inventory;
    private IEquipment m_Equipment;
    private Player m_Player;

    /// <summary>
    /// Looked up with GetComponent on first access and cached in the backing field afterwards.
    /// </summary>
    public IPlayerInventory Inventory => m_Inventory ?? (m_Inventory = GetComponent<IPlayerInventory>());

    public IEquipment Equipment => m_Equipment ?? (m_Equipment = GetComponent<IEquipment>());

    public Player Player => m_Player ?? (m_Player = GetComponent<Player>());

    private void OnGUI()
    {
        if (!HasAuthority || !m_Show) return;

        var btnStyle = new GUIStyle(GUI.skin.button);
        btnStyle.normal.textColor = Color.white;
        btnStyle.fontSize = 8;

        DrawInventory(btnStyle);
    }

    private void DrawInventory(GUIStyle s)
    {
        // A 30-pixel band across the full width at the bottom edge, matching the button height.
        GUILayout.BeginArea(new Rect(0f, Screen.height - 30, Screen.width, 30));
        DrawItems(s, Inventory, Use);
        GUILayout.EndArea();
    }

    private void DrawItems(GUIStyle s, System.Collections.Generic.IEnumerable<Item> items, System.Action<ushort> onPress)
    {
        if (items == null || !items.Any()) return;
        GUILayout.BeginHorizontal();
        // Each pass re-enumerates with Count and ElementAt. j copies the index so each button's
        // callback keeps its own slot, not the loop's final value.
        for (ushort i = 0; i < items.Count(); i++)
        {
            var j = i;
            DrawItem(s, items.ElementAt(i), () => onPress(j));
        }

        GUILayout.EndHorizontal();
    }

    private void DrawItem(GUIStyle s, Item item, System.Action onPress)
    {
        string itemInfo = string.Empty;
        // A null slot still draws a clickable empty 60 by 30 button.
        if (item != null) itemInfo = string.Format("{0}:\n[{1}]", item.id, item.Count);
        if (GUILayout.Button(itemInfo, s, GUILayout.Height(30), GUILayout.Width(60))) onPress();
    }

    private void Use(ushort activeSlot)
    {
        Inventory.ActiveSlot = activeSlot;
        Player.Use(gameObject, Inventory.ActiveSlot);
    }

    private void Unequip(ushort slot)
    {
    }
}


public class InventoryGUIData : NetObjects.NetData
{
    /// <summary>
    /// Serialize and Deserialize are empty, so this data holds no state of its own.
    /// </summary>
    public override NetObjects.NetDataType DataType => NetObjects.NetDataType.InventoryGUI;
    public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) { }

    public override void Serialize(Transport.NetworkWriter writer) { }
}
