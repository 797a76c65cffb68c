/*
 * Key terminal that opens linked doors once the key condition holds. For the Quest item type the
 * quest item must be held. The Active path then moves to NonActive and performs again. The
 * NonActive path consumes the item and drives the doors.
 */
using UnityEngine;

public class TerminalDoorKey : Terminal
{
    [SerializeField]
    [Header("THIS TERMINAL")]
    Door[] m_Doors;
    [SerializeField] string m_ItemKeyID;
    [SerializeField] bool m_OnlyOpen = true;
    [SerializeField] bool m_UseSound = true;
    [SerializeField] ItemType itemType;
    [SerializeField] string[] m_Opened;
    [SerializeField] string[] m_Closed;
    [SerializeField] string[] m_NeedKey;

    bool m_Flag;

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);

        // Only a Quest item type needs the quest item here. Simple items open the
        // terminal only through UseWithItem.
        if (itemType == ItemType.Quest && !Locator.QuestSystem.CheckQuestItem(m_ItemKeyID))
        {
            LoopBubbles(m_NeedKey);
            return;
        }

        // WithItem is set by the AuthPerform override below just before base dispatch.
        if (!Data.WithItem)
            return;

        // The sender's player object gets the achievement counter increment; if it cannot be
        // found, nothing changes.
        Player localPlayer = Locator.ObjectCreator.Get<Player>(sender);

        if (localPlayer == null)
            return;
        localPlayer.SteamAchievements.UpdateCounter(AchievementType.HUB, 1, AchievementUpdateType.Increase);

        // Going NonActive and performing again routes into AuthPerformNonActive, which opens the
        // doors.
        AuthSetState(TerminalState.NonActive);
        AuthPerform();
    }

    protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformNonActive(sender);

        Data.WithItem = false;
        SetDirty();

        // The quest item is removed once, whatever the number of doors.
        Locator.QuestSystem.RemoveQuestItem(m_ItemKeyID);
        foreach (var item in m_Doors)
        {
            item.SendSetStateCmd(TerminalState.Error);
            item.AuthPerform();
        }
    }

    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        base.VisualPerformNonActive(sender);
        LoopBubbles(m_Opened);
    }

    protected override void VisualPerformError(KeyValueStorage.UID sender)
    {
        base.VisualPerformError(sender);
        LoopBubbles(m_Closed);
    }

    /// <summary>
    /// Marks that the item condition is met before the base dispatches to the state hooks.
    /// </summary>
    public override void AuthPerform(KeyValueStorage.UID sender)
    {
        Data.WithItem = true;
        base.AuthPerform(sender);
    }

    /// <summary>
    /// Returns true whenever the player may use the terminal. Only the Simple item type performs
    /// here; Quest type relies on the regular use.
    /// </summary>
    public override bool UseWithItem(Player sender, Item item)
    {
        if (CanBeUsedBy(sender))
        {
            if (itemType == ItemType.Simple)
            {
                Perform(sender);
            }

            return true;
        }

        return false;
    }

    public enum ItemType
    {
        Quest,
        Simple
    }
}
