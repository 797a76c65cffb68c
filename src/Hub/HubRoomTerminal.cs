
/*
 * Room door terminal. Using it while Active opens the linked door, either when the room opens
 * without a key or after a HUB key is taken from the quest items, and then sets itself NonActive.
 * The visuals loop bubbles per state, with a fixed offline message when the room is marked
 * temporarily closed.
 */
namespace Hub
{
    using UnityEngine;

    public class HubRoomTerminal : Terminal
    {
        [SerializeField, Header("this")]
        private bool openWithoutKey;

        [SerializeField]
        private Door door;

        [SerializeField]
        private bool temporarilyClosed;

        private bool TryTakeKey(KeyValueStorage.UID sender)
        {
            // Checks the six key items in order and consumes only the first one held, also raising
            // the sender's HUB achievement counter by one. If the sender is not found as a Player
            // it returns false and consumes nothing.
            for (int i = 1; i <= 6; i++)
            {
                if (Locator.QuestSystem.CheckQuestItem("HUBKey" + StringExtention.S(i)))
                {
                    Player player = Locator.ObjectCreator.Get<Player>(sender);
                    if (player == null)
                    {
                        return false;
                    }
                    Locator.QuestSystem.RemoveQuestItem("HUBKey" + StringExtention.S(i));
                    player.SteamAchievements.UpdateCounter(AchievementType.HUB, 1, AchievementUpdateType.Increase);
                    return true;
                }
            }
            return false;
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            // An already open door returns early, so no key is spent.
            if (door.IsOpened)
            {
                return;
            }
            if (openWithoutKey || TryTakeKey(sender))
            {
                // The door is set to Error before being performed. This terminal then moves to
                // NonActive, so later uses no longer go through this opening path.
                door.AuthSetState(TerminalState.Error);
                door.AuthPerform(sender);
                AuthSetState(TerminalState.NonActive);
                base.AuthPerform(sender);
            }
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            if (temporarilyClosed)
            {
                LoopBubble("Dialog:S12HomeSweetHome:TemporarilyOffline", -1f);
                return;
            }
            LoopBubbles(dmz, -1f);
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(m_NonActive, -1f);
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            LoopBubbles(m_Error, -1f);
        }
    }
}
