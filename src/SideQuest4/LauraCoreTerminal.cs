/*
 * Runs Laura's core terminal. Activation moves it to Error and stores a start time in the
 * networked DeactivateTimeout. The authoritative instance then waits m_LifeTime * 3, notifies the
 * quest event "S4LauraDeactivated", broadcasts a deactivate command and performs Error again.
 */
using System;
using NetObjects;
using Transport;
using UnityEngine;
using Object = System.Object;

namespace SideQuest4
{
    public sealed class LauraCoreTerminalData : TerminalData
    {
        /// <summary>
        /// -1 until activation; serialized after the base terminal fields so the countdown persists
        /// across sync.
        /// </summary>
        public float DeactivateTimeout = -1f;

        public override NetDataType DataType
        {
            get { return NetDataType.LauraCoreTerminal; }
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(DeactivateTimeout);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            DeactivateTimeout = reader.ReadSingle();
        } 
    }

    public class LauraCoreTerminal : Terminal<LauraCoreTerminalData>
    {
        protected override void Start()
        {
            base.Start();
            // Example: with m_LifeTime of 5, m_BlockTime becomes 15, the same limit OnUpdate uses
            // for deactivation.
            m_BlockTime = m_LifeTime * 3;
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            AuthSetState(TerminalState.Error);
            Data.DeactivateTimeout = StartTimeout();
            SetDirty();
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            LoopBubbles(new string[]
            {
                "Dialog:S4Laura:LauraGeneralTerminalMessage1",
                "Dialog:S4Laura:LauraGeneralTerminalMessage2",
                "Dialog:S4Laura:LauraGeneralTerminalMessage3",
            }, -1f);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            // The check is not tied to State; the ref passes the start stored at activation.
            if (HasAuthority && AuthCheckTimeout(ref Data.DeactivateTimeout, (m_LifeTime * 3)))
            {
                QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent,"S4LauraDeactivated");
                // LauraLight handles this command by fading to its sad colour.
                Broadcast(new LauraDeactivateCmd());
                AuthSetState(TerminalState.Error);
                AuthPerform();
            }
        }
    }
}
