/*
 * Shows Laura's lines on a speaker only after an emergency. The emergency command sets a networked
 * ShouldReact flag, and later say commands then show an uppercased popup and play the command's
 * sound.
 */
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public class LauraSpeakerData : NetData
    {
        /// <summary>
        /// The only serialized field; it stays false until a LauraEmergencyCmd arrives, so say
        /// commands before that are ignored.
        /// </summary>
        public bool ShouldReact;

        public override NetDataType DataType
        {
            get { return NetDataType.LauraSpeaker; }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ShouldReact);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            ShouldReact = reader.ReadBoolean();
        }
    }

    public class LauraSpeaker : NetBehaviour<LauraSpeakerData>
    {
        public string Popup { get { return "Debug:Empty"; } }

        private float m_MessageLifeTime = 5f;
        private Sound m_Sound;

        /// <summary>
        /// Looked up on first use through HintCreator and cached once found.
        /// </summary>
        private BrandNewUI.LauraSpeakerHintCreator m_HintCreator;

        private BrandNewUI.LauraSpeakerHintCreator HintCreator
        {
            get
            {
                if (m_HintCreator == null)
                {
                    m_HintCreator = GetComponent<BrandNewUI.LauraSpeakerHintCreator>();
                }
                return m_HintCreator;
            }
        }
        

        public override void CreateInitialData()
        {
            base.CreateInitialData();
            Subscribe(CustomMsgType.LauraEmergencyCmd);
            Subscribe(CustomMsgType.LauraSayCmd);
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            Identity.RegisterCommandHandler<LauraEmergencyCmd>(ReceiveLauraEmergencyCmd);
            Identity.RegisterCommandHandler<LauraSayCmd>(ReceiveLauraSayCmd);
        }

        private void Start()
        {
            // The Sound component is added at runtime, and ReceiveLauraSayCmd checks m_Sound, so
            // say commands arriving before Start do nothing.
            m_Sound = gameObject.AddComponent<Sound>();
        }

        private void ReceiveLauraEmergencyCmd(LauraEmergencyCmd a)
        {
            Data.ShouldReact = true;
            // SetDirty sends the new flag with the data, so other peers and later loads keep
            // reacting.
            SetDirty();
        }

        private void ReceiveLauraSayCmd(LauraSayCmd cmd)
        {
            if (!Data.ShouldReact)
            {
                return;
            }
            if (gameObject != null && m_Sound)
            {
                // The popup text is the result of T() on MessageID, uppercased, shown for 5.
                HintCreator.ShowPopup(cmd.MessageID.T().ToUpper(),5f);
                m_Sound.CmdPlay(cmd.SoundID, 5f);
            }
        }
    }
}
