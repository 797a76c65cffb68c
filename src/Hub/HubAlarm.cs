/*
 * Raises and clears a hub-wide alarm as the day counter nears its limit. The authority instance
 * subscribes to the counter's DayCountChanged event. It starts the alarm once the count reaches
 * MaxDays - 1 while the counter reports Alive, and stops it otherwise. Starting posts a chat
 * reminder, loops a networked sound and drives each assigned light into the Error state.
 * m_AlarmActivated keeps a repeated day change from restarting an alarm that is already running,
 * and losing authority or being destroyed unsubscribes and stops the local sound.
 */
using System.Linq;
using NetObjects;
using UnityEngine;

namespace Hub
{
    public class HubAlarm : NetBehaviourWithoutData
    {
        public HubLight[] lights;
        public GameObject audioSource;
        /// <summary>
        /// Set by AuthStartAlarm and cleared by AuthStopAlarm; StopSignaling leaves it unchanged.
        /// </summary>
        private bool m_AlarmActivated = false;
        
        private HubDayCounter m_HabCounter;
        private Sound m_Sound;

        private HubDayCounter HabCounter
        {
            // Fetched from the locator on first use and cached afterwards.
            get { return m_HabCounter != null ? m_HabCounter : (m_HabCounter = Locator.DayNightControl.HubCounter); }
        }

        private Sound Sound
        {
            get { return m_Sound != null ? m_Sound : (m_Sound = GetComponent<Sound>()); }
        }

        public override void OnAuthority(bool hasAuthority)
        {
            base.OnAuthority(hasAuthority);
            if (hasAuthority)
            {
                Subscribe();
                // Checks the current count as soon as authority arrives, since the subscription
                // alone would not react until the next change; e.g. with MaxDays 10 the alarm
                // starts at day 9 or later.
                if (HabCounter.Active && HabCounter.DayCount >= HabCounter.MaxDays - 1 && HabCounter.Alive && !m_AlarmActivated)
                {
                    AuthStartAlarm();
                }
                return;
            }
            
            // Instances without authority drop the handler and silence their local sound.
            UnSubscribe();
        }

        private void OnDestroy()
        {
            UnSubscribe();
        }

        private void Subscribe()
        {
            if (HabCounter != null) HabCounter.DayCountChanged += AuthOnHubDayCountChanged;
        }

        private void UnSubscribe()
        {
            if (HabCounter != null) HabCounter.DayCountChanged -= AuthOnHubDayCountChanged;
            StopSignaling();
        }

        void AuthOnHubDayCountChanged(int hubDayCount)
        {
            if (!HasAuthority) return;
            
            // A count below the threshold, or a counter that is no longer Alive, calls
            // AuthStopAlarm even when the alarm was never started.
            if (hubDayCount >= HabCounter.MaxDays - 1 && HabCounter.Alive)
            {
                if (!m_AlarmActivated) AuthStartAlarm();
                return;
            }
            
            AuthStopAlarm();
        }

        [ContextMenu("AlarmOn")]
        public void AuthStartAlarm()
        {   
            "Interface:Chat:HUBReminder".T().ToChat();

            Sound.CmdLoop("signaling", 50f);
            
            foreach (var light in lights.Where(i => i != null))
            {
                // Each non-null light is switched to Error and then performed with UID.Invalid as
                // the sender.
                light.SendSetStateCmd(TerminalState.Error);
                light.Perform(KeyValueStorage.UID.Invalid);
            }

            m_AlarmActivated = true;
        }
        
        [ContextMenu("AlarmOff")]
        public void AuthStopAlarm()
        {
            Sound.CmdStop();
            m_AlarmActivated = false;
        }

        public void StopSignaling()
        {
            // Only stops the sound locally on audioSource and does not clear m_AlarmActivated.
            Sound.LocalStop(audioSource);
        }
    }
}
