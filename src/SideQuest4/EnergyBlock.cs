/*
 * Drives an energy block whose activation normally moves it to Broken. Broken broadcasts a message
 * built from dmz[0], sends Error to the door and performs it, sets the optional other door
 * terminal to NonActive, and settles in NonActive. A counter shared by the Active and NonActive
 * handlers unlocks a rare alternate path that performs Error, which plays "RickRoll", and shows a
 * "Yeeeah" bubble.
 */
using System;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public class EnergyBlock : Terminal
    {
        [SerializeField] private Door m_Door;
        [SerializeField] private ParticleSystem m_Parts;
        [SerializeField] private Terminal m_OtherDoorTerminal;

        private Animator m_Animator;

        private Animator Animator
        {
            get { return m_Animator != null ? m_Animator : (m_Animator = GetComponent<Animator>()); }
        }

        /// <summary>
        /// Counts activations across both auth handlers; the alternate path needs it above 8, that
        /// is, after nine counts.
        /// </summary>
        private int roflocounter = 0;
        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            // Next(0, 100) yields 0 to 99, so <= 3 matches four values: a 4 in 100 chance once the
            // counter allows it. This branch returns before the counter is incremented.
            if (new System.Random().Next(0, 100) <= 3 && roflocounter > 8)
            {
                AuthSetState(TerminalState.Error);
                AuthPerform();
                AuthSetState(TerminalState.Active);
                LoopBubble("Yeeeah", -1f);
                return;
            }

            AuthSetState(TerminalState.Broken);
            Data.DisablePopup = true;
            SetDirty();

            roflocounter++;
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            // Resetting first clears any pending trigger, so each activation fires "Open" afresh.
            Animator.ResetTrigger("Open");
            Animator.SetTrigger("Open");
            Sound.CmdPlay("DoorOpen", 10f, true, false);
        }

        protected override void AuthPerformBroken(KeyValueStorage.UID sender)
        {
            base.AuthPerformBroken(sender);
            Broadcast(new LauraEnergyBlockCmd{Message = new LauraMessage(dmz[0],LauraEmotion.NoEmotion)});
            m_Door.SendSetStateCmd(TerminalState.Error);
            
            m_Door.Perform(sender);
            
            if (m_OtherDoorTerminal != null)
            {
                m_OtherDoorTerminal.SendSetStateCmd(TerminalState.NonActive);
            }

            AuthSetState(TerminalState.NonActive);
        }

        protected override void VisualPerformBroken(KeyValueStorage.UID sender)
        {
            base.VisualPerformBroken(sender);
            // Effects are skipped if the state has already moved on from Broken by the time this
            // runs.
            if (State == TerminalState.Broken)
            {
                m_Parts.Play();
                Sound.CmdPlay("ElectricZap", 15f, true, false);
            }
        }

        protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformNonActive(sender);
            // Same 4 in 100 chance, but here the state returns to Broken, and with no return the
            // counter still increments below.
            if (new System.Random().Next(0, 100) <= 3 && roflocounter > 8)
            {
                AuthSetState(TerminalState.Error);
                AuthPerform();
                AuthSetState(TerminalState.Broken);
                LoopBubble("Yeeeah", -1f);
            }

            roflocounter++;
            Data.DisablePopup = true;
            SetDirty();
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            Animator.ResetTrigger("Open");
            Animator.SetTrigger("Open");
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            Animator.ResetTrigger("RickRoll");
            Animator.SetTrigger("RickRoll");
        }
    }
}
