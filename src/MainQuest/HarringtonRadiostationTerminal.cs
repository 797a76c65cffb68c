/*
 * Radio station terminal that hands out a key card. Perform shows the key card item window before
 * the base perform runs. Performing while Active switches to NonActive, reveals the map around the
 * terminal, reports the quest event, adds the KeyCardVapor3C quest item and sends a pickup notice
 * to the sender. Start hides both mind triggers, and they stay hidden until the Active visual
 * turns them on.
 */
using BrandNewUI;
using UnityEngine;
using NewNetMsg;

namespace MainQuest
{
    public class HarringtonRadiostationTerminal : Terminal
    {
        [SerializeField]
        [Header("This terminal")]
        private Sprite m_KeyCardPic;

        [SerializeField] private GameObject m_MindTrigger;
        [SerializeField] private GameObject m_MindTriggerExitFromRoom;

        /// <summary>
        /// Radius passed to MapController.OpenPosition around this terminal's position.
        /// </summary>
        private const int m_RadiusToOpen = 4;
        
        

        protected override void Start()
        {
            base.Start();
            // Both triggers start hidden; only VisualPerformActive turns them back on.
            m_MindTrigger.SetActive(false);
            m_MindTriggerExitFromRoom.SetActive(false);
        }

        public override void Perform(KeyValueStorage.UID sender)
        {
            // The window is shown on every Perform call, whatever the current state.
            TextQuestItemWindow("Dialog:M5Harrington:Msg3", m_KeyCardPic);
            base.Perform(sender);
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
            Locator.ObjectCreator.MapController.OpenPosition(KeyValueStorage.UID.Invalid, transform.position, m_RadiusToOpen);
            QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "RadioStationIsActivated");
            QuestSystem.GetInstance().AddQuestItem(new Item("KeyCardVapor3C", 1));
            SendCommand<ItemPickupedNotifyCmd>(new ItemPickupedNotifyCmd
            {
                Receiver = (uint) sender,
                Item =  new Item("KeyCardVapor3C", 1)
            });
        }
        
        public override string Popup
        {
            get
            {
                // Only the Active state replaces the popup text; every other state falls back to
                // the base popup.
                if (State == TerminalState.Active)
                {
                    return "Terminal:ActivateRadiostation".T();
                }
                
                return base.Popup;
            }
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            m_MindTrigger.SetActive(true);
            m_MindTriggerExitFromRoom.SetActive(true);
            LoopBubbles(new[] {"Dialog:M5Harrington:Msg3"}, -1f);
            "Interface:RadiostationActivation".T().ToChat();
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(m_NonActive, -1f);
        }
    }
}
