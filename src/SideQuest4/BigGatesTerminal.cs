/*
 * Runs a gate terminal that, when activated by a player holding the configured quest item,
 * switches to NonActive, stores the result of StartTimeout() in its networked data and broadcasts
 * an opened command. While NonActive, updates turn the lights on once and fire the Animator
 * "Start" trigger. The authoritative instance then waits out a limit of 5 and performs Error, and
 * the Error handler sends Error to the gates and performs them.
 */
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public sealed class BigGatesTerminalData : TerminalData
    {
        /// <summary>
        /// -1 until activation stores the start value; it is serialized after the base terminal
        /// fields, and Deserialize reads it back in that position.
        /// </summary>
        public float OpenGatesTimeout = -1f;

        public override NetDataType DataType
        {
            get { return NetDataType.BigGatesTerminal; }
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(OpenGatesTimeout);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            OpenGatesTimeout = reader.ReadSingle();
        }
    }

    public class BigGatesTerminal : Terminal<BigGatesTerminalData>
    {
        [SerializeField] [Header("Big Gates Terminal")] private string[] m_NeedKey;
        [SerializeField] private string m_ItemID;
        [SerializeField] private Door m_Gates;
        [SerializeField] private Light[] m_Lights;
        [SerializeField] private Renderer[] m_Renderers;
        [SerializeField] private Material m_OffLight;
        [SerializeField] private Material m_OnLight;

        /// <summary>
        /// Local flag so the light switch and Animator trigger run once per state change rather
        /// than on every update.
        /// </summary>
        private bool m_LightsAreOn;

        protected override void Start()
        {
            base.Start();
            // m_Renderers is indexed with the m_Lights index, so it needs at least as many entries
            // as m_Lights.
            for (int i = 0; i < m_Lights.Length; i++)
            {
                m_Lights[i].enabled = false;
                m_Renderers[i].material = m_OffLight;
            }
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            if (QuestSystem.GetInstance().CheckQuestItem(m_ItemID))
            {
                AuthSetState(TerminalState.NonActive);
                // Stored in Data and marked dirty so the start that OnUpdate checks survives
                // serialization.
                Data.OpenGatesTimeout = StartTimeout();

                SetDirty();

                Broadcast(new BigGatesTerminalOpenedCmd());
            }
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            if (QuestSystem.GetInstance().CheckQuestItem(m_ItemID))
            {
                LoopBubbles(dmz, -1f);
            }
            else
            {
                LoopBubbles(m_NeedKey, -1f);
            }
        }

        protected override void AuthPerformError(KeyValueStorage.UID sender)
        {
            base.AuthPerformError(sender);
            m_Gates.SendSetStateCmd(TerminalState.Error);
            m_Gates.Perform();
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(m_NonActive, -1f);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (State == TerminalState.NonActive)
            {
                if (!m_LightsAreOn)
                {
                    for (int i = 0; i < m_Lights.Length; i++)
                    {
                        m_Lights[i].enabled = true;
                        m_Renderers[i].material = m_OnLight;
                    }

                    GetComponent<Animator>().SetTrigger("Start");
                    m_LightsAreOn = true;
                }

                // Only the authority advances the timeout; the ref passes the stored field, and
                // the limit of 5 is counted from the value saved at activation.
                if (HasAuthority && AuthCheckTimeout(ref Data.OpenGatesTimeout, 5f))
                {
                    AuthSetState(TerminalState.Error);
                    AuthPerform();
                }
            }
            else
            {
                // Any other state, including Error after the timeout, reverses the lighting and
                // fires the "Stop" trigger once.
                if (m_LightsAreOn)
                {
                    GetComponent<Animator>().SetTrigger("Stop");
                    for (int i = 0; i < m_Lights.Length; i++)
                    {
                        m_Lights[i].enabled = false;
                        m_Renderers[i].material = m_OffLight;
                    }

                    m_LightsAreOn = false;
                }
            }
        }
    }
}
