/*
 * Drives a gate Door from the day-night cycle and from its own terminal states. GateTerminalData
 * carries a synced night flag and a one-shot flag. OnUpdate runs only on the authority and only
 * while the terminal is not NonActive; it records each change of phase and breaks the gate as
 * night ends. Performing Active at night forces the gate into Error. Performing NonActive forces
 * the gate into Error once, guarded by ANAFlag.
 */
using NetObjects;
using Transport;
using UnityEngine;
using KeyValueStorage;

namespace SideQuest7
{
    /// <summary>
    /// Данные Gate Terminal'a
    /// </summary>
    public sealed class GateTerminalData : TerminalData
    {
        /// <summary>
        /// Флаг ночной фазы
        /// </summary>
        public bool Active;

        /// <summary>
        /// Флаг выполненного перехода в неактивное состояние
        /// </summary>
        public bool ANAFlag;

        public override NetDataType DataType => NetDataType.GateTerminal;

        /// <summary>
        /// Field order must match Deserialize: the base data, then Active, then ANAFlag.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Active);
            writer.Write(ANAFlag);
        }

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);

            Active = reader.ReadBoolean();
            ANAFlag = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// Класс для управления Воротами
    /// </summary>
    public class GateTerminal : Terminal<GateTerminalData>
    {
        /// <summary>
        /// Ворота
        /// </summary>
        [Header("Gate Terminal")]
        [SerializeField]
        private Door gate;


        #region States

        protected override void AuthPerformActive(UID sender)
        {
            base.AuthPerformActive(sender);
            // Acts only during night, and is skipped when the gate is already in Error, so
            // repeated use does not re-send the command.
            if (Data.Active && gate.State != TerminalState.Error)
            {
                gate.SendSetStateCmd(TerminalState.Error);
                gate.AuthPerform(sender);
            }
        }

        protected override void VisualPerformActive(UID sender)
        {
            base.VisualPerformActive(sender);
            if (Data.Active)
            {
                LoopBubbles(new[] { "Dialog:S7Shadows:TerminalGatesOpen" });
            }
            else
            {
                LoopBubbles(new[] { "Dialog:S7Shadows:TerminalGatesClosed" });
            }
        }


        protected override void AuthPerformNonActive(UID sender)
        {
            base.AuthPerformNonActive(sender);
            // ANAFlag makes this happen only once. It is set and marked dirty before the gate
            // command, so later NonActive performs, or data loaded with the flag set, skip it.
            if (!Data.ANAFlag)
            {
                Data.ANAFlag = true;
                SetDirty();
                gate.SendSetStateCmd(TerminalState.Error);
                gate.Perform(sender);
            }
        }

        protected override void VisualPerformNonActive(UID sender)
        {
            base.VisualPerformNonActive(sender);
            if (Data.ANAFlag)
            {
                LoopBubbles(new[] { "Dialog:S7Shadows:TerminalGatesOpen" });
            }
        }

        #endregion

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (State == TerminalState.NonActive)
                return;

            if (!HasAuthority)
                return;

            // Returns early unless the phase has changed. For example, going from night to dusk
            // with Data.Active true gives currentTemp false; a non-Default gate is then broken and
            // false is stored, so the following frames exit at the equality check.
            var currentTemp = Locator.ObjectCreator.DayNightControl.CurrentPhase == DayPhase.Night;
            if (Data.Active == currentTemp)
                return;

            // When night ends, the gate is set to Broken unless it is already Default.
            if (Data.Active && !currentTemp && gate.State != TerminalState.Default)
            {
                gate.SendSetStateCmd(TerminalState.Broken);
                gate.AuthPerform();
            }

            Data.Active = currentTemp;
            SetDirty();
        }
    }
}
