/*
 * Megaphone terminal with a countdown. Performing NonActive on the authority stores a start time
 * in DeactivateTimeout, and performing Active clears it to -1. OnUpdate on every client shows a
 * whole-second countdown bubble from the synced data. On the authority, once AuthCheckTimeout
 * reports expiry against m_SpeakTime, it calls CmdActivate(false). NonActive loops the signaling
 * sound and Active stops it.
 */
using NetObjects;
using Transport;
using UnityEngine;
using KeyValueStorage;

namespace SideQuest8
{
    /// <summary>
    /// Данные Терминала Мегафона
    /// </summary>
    public sealed class MegafonObjectData : ActivatableTerminalData
    {
        /// <summary>
        /// Время до деактивации
        /// </summary>
        public float DeactivateTimeout = -1;


        public override NetDataType DataType => NetDataType.MegafonObjectData;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(DeactivateTimeout);
        }

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);

            DeactivateTimeout = reader.ReadSingle();
        }
    }

    public class MegafonObject : ActivatableTerminal<MegafonObjectData>
    {
        [SerializeField]
        private float m_SpeakTime;

        /// <summary>
        /// Last number shown. It is kept locally so that each second is announced only once.
        /// </summary>
        private int m_LastSpeakNumber = -1;

        protected override TerminalState StateOFF => TerminalState.NonActive;

        protected override TerminalState StateON => TerminalState.Active;

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Отображаем количество оставшегося времени до появления ТМ
            if (Data.DeactivateTimeout != -1)
            {
                // Whole seconds until DeactivateTimeout + m_SpeakTime on the day-night clock. For
                // example, a timeout of 100, a speak time of 10 and a clock of 103.4 give
                // floor(6.6) = 6, shown as the timer text followed by "6...".
                int speak = Mathf.FloorToInt(Data.DeactivateTimeout + m_SpeakTime - Locator.DayNightControl.Time);
                if (speak > 0 && speak != m_LastSpeakNumber)
                {
                    LoopBubble("Dialog:S8DarkMatter:Timer".T() + " " + speak + "...", 1.0f);
                    m_LastSpeakNumber = speak;
                }
            }

            // The bubble above runs on every client; only the authority checks for expiry.
            if (!HasAuthority)
            {
                return;
            }

            // Если время деактивации окончено, то делаем данный объект не активным
            if (AuthCheckTimeout(ref Data.DeactivateTimeout, m_SpeakTime))
            {
                // AuthCheckTimeout takes DeactivateTimeout by reference, so it can change the
                // stored value itself.
                CmdActivate(false);
            }
        }

        protected override void AuthPerformNonActive(UID sender)
        {
            base.AuthPerformNonActive(sender);
            // The value returned by StartTimeout becomes the reference point for the countdown
            // computed in OnUpdate.
            Data.DeactivateTimeout = StartTimeout();
            SetDirty();
        }

        protected override void AuthPerformActive(UID sender)
        {
            base.AuthPerformActive(sender);
            Data.DeactivateTimeout = -1;
            SetDirty();
        }

        protected override void VisualPerformNonActive(UID sender)
        {
            base.VisualPerformNonActive(sender);
            // Both visual handlers log an error and return, instead of throwing, when Sound is
            // missing.
            if (Sound == null)
            {
                UnityEngine.Debug.LogError("Sound is null in MegafonObject");
                return;
            }
            Sound.LocalLoop(gameObject, "signaling", 30.0f);
        }

        protected override void VisualPerformActive(UID sender)
        {
            base.VisualPerformActive(sender);
            if (Sound == null)
            {
                UnityEngine.Debug.LogError("Sound is null in MegafonObject");
                return;
            }
            StopAllCoroutines();
            Sound.CmdStopLoop();
        }
    }
}
