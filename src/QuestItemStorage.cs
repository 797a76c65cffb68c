/*
 * Keeps a networked list of quest items with counts. Clients call AddQuestItem or RemoveQuestItem,
 * which only send a command. The registered command handler edits Data.QuestItems, marks the data
 * dirty and sends an RPC, and the RPC handler raises OnQuestItemUpdate. OnInit registers both
 * handlers and hands this storage to the Locator quest system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;

/// <summary>Data for quest item storage.</summary>
public class QuestItemStorageData : NetData
{
    public List<Item> QuestItems = new List<Item>();

    /// <summary>The type of this <see cref="NetData"/>.</summary>
    public override NetDataType DataType
    {
        get { return NetDataType.QuestItemStorage; }
    }

    /// <summary>Serializes the data.</summary>
    public override void Serialize(NetworkWriter writer)
    {
        // Each item is written with false as the second Serialize argument. Deserialize reads
        // items through the constructor that takes the same format version.
        SerializeList(writer, QuestItems,
            (w, i) => i.Serialize(w, false)
        );
    }

    /// <summary>Deserializes the data.</summary>
    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        // Replaces the whole list rather than merging into it.
        QuestItems =
            DeserializeList(reader, r => new Item(r, formatVersion)).ToList();
    }
}

/// <summary>Storage of all the quest items a player has.</summary>
public class QuestItemStorage : NetBehaviour<QuestItemStorageData>
{

    /// <summary>All the quest items in the storage.</summary>
    public IEnumerable<Item> QuestItems
    {
        get { return Data.QuestItems; }
    }

    /// <summary>
    /// Called when an item is added to this storage.
    /// First parameter will be the item id; Second parameter specifies if item was received (true).
    /// </summary>
    public event Action<string, bool> OnQuestItemUpdate = (string a, bool b) => { };

    private void QuestItemReceivedRpcHandler(QuestItemUpdateRpc rpc)
    {
        OnQuestItemUpdate(rpc.ItemID, rpc.Received);
    }

    private void QuestItemUpdateCmdHandler(QuestItemUpdateCmd cmd)
    {
        // Items are matched by id only, and the first match is the one updated.
        Item item = Data.QuestItems.FirstOrDefault(i => i.id == cmd.ItemID);

        if (item == null)
        {
            if (cmd.Type == QuestItemUpdateCmd.UpdateType.AddItem)
            {
                // A new entry starts at count 1, whatever the source item's count was.
                Data.QuestItems.Add(new Item(cmd.ItemID, 1));
            }
            else
            {
                Debug.LogErrorFormat("Trying to remove a non-existing item {0}!", cmd.ItemID);
                // Returns before SetDirty and the RPC, so a failed removal is neither synced nor
                // announced.
                return;
            }
        }
        else
        {
            if (cmd.Type == QuestItemUpdateCmd.UpdateType.AddItem)
            {
                ++item.Count;
            }
            else
            {
                // Example: with count 3, a removal leaves 2 and the entry stays. With count 1, the
                // count drops to 0 and the entry is deleted.
                --item.Count;
                if (item.Count == 0)
                {
                    Data.QuestItems.Remove(item);
                }
            }
        }

        SetDirty("AddQuestItem");
        // Received is true for adds and false for removals. Listeners get it together with the
        // item id.
        SendRpc(new QuestItemUpdateRpc
        {
            ItemID = cmd.ItemID,
            Received = cmd.Type == QuestItemUpdateCmd.UpdateType.AddItem
        });
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        // Each new storage starts with an empty list, replacing the one from the field
        // initializer.
        Data.QuestItems = new List<Item>();
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // Both handlers must be registered before any command or RPC for this object arrives, or
        // it is not handled here.
        Identity.RegisterCommandHandler<QuestItemUpdateCmd>(QuestItemUpdateCmdHandler);
        Identity.RegisterRPCHandler<QuestItemUpdateRpc>(QuestItemReceivedRpcHandler);
        ((IQuestSystemConfig)Locator.QuestSystem).SetQuestItemStorage(this);
    }

    /// <summary>
    /// Call Client Only.
    /// Add a quest item to the storage.
    /// </summary>
    public void AddQuestItem(Item item)
    {
        // Only the id is sent, so each call adds exactly one unit regardless of item.Count.
        SendCommand(new QuestItemUpdateCmd
        {
            ItemID = item.id,
            Type = QuestItemUpdateCmd.UpdateType.AddItem
        });
    }

    /// <summary>Call Client Only. Remove an item from the quest item storage.</summary>
    public void RemoveQuestItem(string itemId)
    {
        SendCommand(new QuestItemUpdateCmd
        {
            ItemID = itemId,
            Type = QuestItemUpdateCmd.UpdateType.RemoveItem
        });
    }

    /// <summary>Checks if there is an item with id in the storage.</summary>
    public bool CheckQuestItem(string id)
    {
        // True if any entry has this id, whatever its count.
        return QuestItems.Any(x => x.id == id);
    }
}
