/*
 * Raises a custom quest event, named in the inspector, with the using player when the Active state
 * is performed on the authority. It then optionally sends the activation command to a linked item
 * taker.
 */
using Transport;
using UnityEngine;

public class TerminalCustomQuestEvent : Terminal
{
    [SerializeField] string m_Event = "";
    [SerializeField] FetchQuestItemTaker m_ScottyItemTaker;

    protected override void AuthPerformActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformActive(sender);

        // An empty event name skips both the quest notification and the item taker command.
        if (string.IsNullOrEmpty(m_Event)) return;

        Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(m_Event), sender);
        
        if (m_ScottyItemTaker != null)
        {
            m_ScottyItemTaker.SendCommand<ActivateScottyCmd>(new ActivateScottyCmd());
        }
    }
}
