/*
 * Gates a door on a generator. Activation tries to consume a generator; on success it sends Error
 * to the door and performs it, shows the generator slot and moves to NonActive. Start, OnInit and
 * PostDeserialize show the slot again from the stored NonActive state, so it also appears after
 * loading or syncing.
 */
using Transport;
using UnityEngine;

namespace SideQuest5
{
    public class DoorGenerator : Terminal
    {
        private static readonly string[] m_Opened = new[] {"Dialog:Terminal:DoorOpened"};
        private static readonly string[] m_Requires = new[] {"Terminal:RequiresGenerator"};

        [SerializeField] [Header("THIS TERMINAL")] private Door m_Door;
        [SerializeField] private GameObject m_GeneratorSlot;

        protected override void Start()
        {
            base.Start();
            // Start also hides the slot for any other state; OnInit and PostDeserialize only ever
            // show it.
            m_GeneratorSlot.SetActive(Data.State == TerminalState.NonActive);
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            // When no generator is consumed nothing changes, and the Active bubble keeps showing
            // the requirement.
            if (TerminalUtility.ConsumeGenerator())
            {
                m_Door.SendSetStateCmd(TerminalState.Error);
                m_Door.Perform();
                m_GeneratorSlot.SetActive(true);
                AuthSetState(TerminalState.NonActive);
                AuthPerform();
            }
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            LoopBubbles(m_Requires, -1f);
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(m_Opened, -1f);
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            if (Data.State == TerminalState.NonActive)
            {
                m_GeneratorSlot.SetActive(true);
            }
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();
            if (Data.State == TerminalState.NonActive)
            {
                m_GeneratorSlot.SetActive(true);
            }
        }
    }
}
