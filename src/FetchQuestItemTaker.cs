/*
 * Runs a daily fetch quest station where players hand over items of one randomly chosen category.
 * Each accepted item counts down a daily quota, goes to a linked giver by id and leaves the
 * station's inventory. FetchQuestItemTakerData holds the networked state. OnInit maps item ids to
 * categories from an XML asset and registers command handlers. The authority instance reacts to
 * day changes and quest steps to lock, reset or reroll the station, marking data dirty after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BrandNewUI;
using NetObjects;
using Transport;
using UnityEngine;
using Random = UnityEngine.Random;
using NewNetMsg;

public class FetchQuestItemTakerData : NetData
{
    public FetchQuestItemTaker.Category RequiredItemCategory;
    public bool IsUnlocked;
    public int LastActivateDate;
    public int ItemCountLeft;
    public KeyValueStorage.UID CurrentUser;

    public override NetDataType DataType
    {
        get { return NetDataType.FetchQuestItemTaker; }
    }

    /// <summary>
    /// Field order must match Deserialize exactly; the category travels as a single byte, which the
    /// byte-based enum always fits, and CurrentUser as a packed uint.
    /// </summary>
    public override void Serialize(Transport.NetworkWriter writer)
    {
        writer.Write((byte)RequiredItemCategory);
        writer.Write(IsUnlocked);
        writer.Write(LastActivateDate);
        writer.Write(ItemCountLeft);
        writer.WritePackedUInt32((uint)CurrentUser);
    }

    public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        RequiredItemCategory = (FetchQuestItemTaker.Category)reader.ReadByte();
        IsUnlocked = reader.ReadBoolean();
        LastActivateDate = reader.ReadInt32();
        ItemCountLeft = reader.ReadInt32();
        CurrentUser = (KeyValueStorage.UID)reader.ReadPackedUInt32();
    }
}

public class FetchQuestItemTaker : NetBehaviour<FetchQuestItemTakerData>
{
    public enum Category : byte
    {
        MWeapon,
        RWeapon,
        Armor,
        Boots,
        Tools,
    }

    /// <summary>
    /// Quota restored on every reset; TakeItem counts ItemCountLeft down from this.
    /// </summary>
    private const int ITEMS_PER_DAY = 8;
    /// <summary>
    /// Days that must pass after LastActivateDate before a reset: activated on day 10, days 11 and
    /// 12 lock the station, day 13 or later resets it.
    /// </summary>
    private const int QUEST_COOLDOWN = 3;
    private const string ScottyQuestID = "S14DailySurvivor";

    [SerializeField] private TextAsset m_RewardsXML;
    [SerializeField] private FetchQuestItemGiver m_Giver;

    private Dictionary<string, Category> m_CategoryByItem;

    /// <summary>
    /// Becomes false once TakeItem drops ItemCountLeft to 0 or the station is locked.
    /// </summary>
    public bool IsActive
    {
        get { return Data.IsUnlocked && Data.ItemCountLeft > 0; }
    }

    public string RequiredCategory
    {
        // Builds a localization key from the enum name, e.g. Armor gives "Interface:Fetch:Armor",
        // and translates it with T().
        get { return ("Interface:Fetch:" + Data.RequiredItemCategory).T(); }
    }

    private IInventory m_Inventory;
    private IInventory Inventory
    {
        get
        {
            // Whenever m_Inventory is null, searches this GameObject, children first, for an
            // IInventory.
            return m_Inventory
                   ?? gameObject.FindInterfaceInGameObject<IInventory>(ComponentHelper.SeekPriority.ChildrenFirst);
        }
    }

    private Category[] m_Categories;

    /// <summary>
    /// True only if the item's id is listed in the XML-built map under today's required category;
    /// null or unlisted ids give false.
    /// </summary>
    public bool CanPutItem(Item item)
    {
        if (item == null)
        {
            return false;
        }
        Category category;
        if(m_CategoryByItem.TryGetValue(item.id, out category) && category == Data.RequiredItemCategory)
        {
            return true;
        }
        return false;
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // Skipped when CreateInitialData has already filled the array.
        if (m_Categories == null)
        {
            m_Categories = Enum.GetValues(typeof (Category)).Cast<Category>().ToArray();
        }
        var doc = new XmlDocument();
        doc.InnerXml = m_RewardsXML.text;
        // The document's last child holds the definitions; its last child has one element per
        // category, with a type attribute naming a Category and children whose id attributes are
        // item ids.
        var root = doc.LastChild;
        Identity.RegisterCommandHandler<ActivateScottyCmd>(UnlockScottyHandler);
        Identity.RegisterCommandHandler<SendLastScottyActivateDate>(ActiveateScottyQuestHandler);
        Identity.RegisterCommandHandler<InvRemoveItemCmd>(RemoveItemHandler);
        Identity.RegisterCommandHandler<FetchQuestTakeItemCmd>(TakeItem);
        // Flattens each category into (category, item id) pairs; Enum.Parse throws on an unknown
        // type name and ToDictionary throws if an id appears twice, even under different
        // categories.
        m_CategoryByItem = root.LastChild.OfType<XmlElement>()
            .Select(x => new
            {
                c = (Category)Enum.Parse(typeof(Category), x.GetAttrValue("type")),
                ns = x.OfType<XmlElement>()
            })
            .SelectMany(x => x.ns.Select(x1 => new { c = x.c, i = x1.GetAttrValue("id") }))
            .ToDictionary(k => k.i, v => v.c);
    }

    private void ActiveateScottyQuestHandler(SendLastScottyActivateDate cmd)
    {
        // OnDayChangedAuth later compares this day and closes this user's window when locking.
        Data.CurrentUser = cmd.UID;
        Data.LastActivateDate = cmd.Day;
        SetDirty("Received scotty quest activate");
    }

    private void RemoveItemHandler(InvRemoveItemCmd cmd)
    {
        // Nonpositive counts are ignored; for a known sender, when AuthRemove returns 0 the item
        // is sent back to that player to add, or drop just above them.
        if (cmd.Item.Count <= 0)
        {
            return;
        }
        var player = Locator.ObjectCreator.Get<Player>(cmd.Sender);
        if (player != null && Inventory.AuthRemove(cmd.Item.id, cmd.Item.Count) == 0)
        {
            player.SendCommand(new InvAddOrThrowCmd { Item = cmd.Item, DropPosition = player.transform.position + Vector3.up });
        }
    }

    private void OnDayChangedAuth(int day)
    {
        if (!HasAuthority)
        {
            return;
        }
        // -1 marks no recorded activation, set by reset and initial data, so nothing happens;
        // repeated calls for the same day are ignored, and earlier days fall through.
        if (Data.LastActivateDate < 0 || Data.LastActivateDate == day)
        {
            return;
        }
        if (day > Data.LastActivateDate)
        {
            if (day - Data.LastActivateDate >= QUEST_COOLDOWN)
            {
                AuthResetData();
            }
            else
            {
                // Inside the cooldown: close the activating user's window, lock the station and
                // force the quest to Completed.
                SendCommand(new CloseWindowCmd {WindowType = WindowType.FetchQuestItemTaker, WindowOwner = Data.CurrentUser, Receiver = (uint)Data.CurrentUser});
                Data.IsUnlocked = false;
                Locator.QuestSystem.ForceChangeQuestState(ScottyQuestID, CompletionState.Completed);
                SetDirty("Scotty locked");
            }
        }
    }

    private void AuthResetData()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Kuda ti lezesh bez avtoriteta, zaebal?");
            return;
        }
        // Reopens the quest for all players, then refills the quota, clears the activation record
        // and user, and rolls a new category.
        Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd(new ThinkCmdMsg { ThinkId = "Quest:S14DailySurvivor:FetchReady" });
        Locator.QuestSystem.ForceChangeQuestState(ScottyQuestID, CompletionState.Active);
        Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S14Restart"));
        Data.IsUnlocked = true;
        Data.ItemCountLeft = ITEMS_PER_DAY;
        Data.LastActivateDate = -1;
        Data.CurrentUser = KeyValueStorage.UID.Invalid;
        Data.RequiredItemCategory = m_Categories[Random.Range(0, m_Categories.Length)];
        SetDirty("Scotty data reseted");
    }

    private void UnlockScottyHandler(ActivateScottyCmd cmd)
    {
        Data.IsUnlocked = true;
        SetDirty("Handled Scotty activate");
    }

    public override void OnAuthority(bool hasAuthority)
    {
        base.OnAuthority(hasAuthority);
        if (hasAuthority)
        {
            // The immediate call evaluates the current day at once rather than waiting for the
            // next DayCounted event.
            Locator.QuestSystem.OnQuestStepComplete += AuthSelectRandomCategory;
            Locator.DayNightControl.DayCounted += OnDayChangedAuth;
            OnDayChangedAuth(Locator.DayNightControl.DayCount);
        }
        else
        {
            Locator.DayNightControl.DayCounted -= OnDayChangedAuth;
            Locator.QuestSystem.OnQuestStepComplete -= AuthSelectRandomCategory;
        }
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        m_Categories = Enum.GetValues(typeof (Category)).Cast<Category>().ToArray();
        Data.RequiredItemCategory = m_Categories[Random.Range(0, m_Categories.Length)];
        // Starts with no recorded activation and a full quota.
        Data.LastActivateDate = -1;
        Data.ItemCountLeft = ITEMS_PER_DAY;
        SetDirty("RequiredItemCategory");
    }

    private void AuthSelectRandomCategory(string questId, string stepId)
    {
        // Rerolls only when step S14Delay of the Scotty quest completes.
        if (questId != ScottyQuestID || stepId != "S14Delay") return;
        var categories = Enum.GetValues(typeof(Category)).Cast<Category>().ToArray();
        Data.RequiredItemCategory = categories[Random.Range(0, categories.Length)];
        SetDirty("RequiredItemCategory");
    }

    public void TakeItem(FetchQuestTakeItemCmd cmd)
    {
        // Only the first inventory slot is checked; an item of the wrong category stays where it
        // is.
        var item = Inventory.First();
        if (item == null)
        {
            return;
        }
        if (CanPutItem(item))
        {
            // The test is == 0, so only the step from 1 to 0 broadcasts the timeout think and
            // completes the quest.
            if(--Data.ItemCountLeft == 0)
            {
                Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd(new ThinkCmdMsg { ThinkId = "Quest:S14DailySurvivor:S14Bring:FetchTimeout" });
                Locator.QuestSystem.ForceChangeQuestState(ScottyQuestID, CompletionState.Completed);
            }
            SetDirty("Changed item count left");
            Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S14Bring"));
            // The giver receives the item id before one unit is removed from slot 0.
            m_Giver.GiveItem(item.id);
            Inventory.AuthRemoveSingleSlot(0, 1);
        }
    }
}
