/*
 * Plays a one-time scream when a player first walks into the trigger and gives that player a
 * scripted thought. The activation flag is synced data, checked and set only on the authority, so
 * later entries by any player do nothing.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace NetObjects
{
    public class WendigoVoiceTriggerData : NetData
    {
        public bool WasActivated;

        public override NetDataType DataType => NetDataType.WendigoVoiceTriggerData;

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            WasActivated = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(WasActivated);
        }
    }

    public class WendigoVoiceTrigger : NetBehaviour<WendigoVoiceTriggerData>
    {
        [SerializeField] private float m_ScreamDistance = 10.0f;
        [SerializeField] private string m_ScreamSoundId;
        [SerializeField] private Sound m_Sound;
        [SerializeField] private string m_PlayerMindId;

        public void OnTriggerEnter(Collider other)
        {
            if (!HasAuthority) return;

            var player = other.GetComponent<Player>();

            if (player != null)
            {
                if (!Data.WasActivated)
                {
                    Data.WasActivated = true;
                    // The flag is set before the sound check, so even without a Sound component
                    // the trigger is spent.
                    SetDirty("VoiceTriggerActivate");

                    if (m_Sound != null)
                    {
                        m_Sound.CmdPlay(m_ScreamSoundId, m_ScreamDistance);
                        // Sent to the entering player's mind system only when a Sound is assigned.
                        player.MindSystem.SendCommand(new ThinkCmdMsg {ThinkId = m_PlayerMindId});
                    }
                }
            }
        }
    }
}
