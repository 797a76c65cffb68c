/*
 * Synced music player. HubMusicPlayData carries the current clip index and a playing flag. Using
 * the player toggles Playing, and the Next and Previous button terminals send a HubMusicButtonCmd
 * that steps the index and wraps it into 0 to 11. Each change marks the data dirty and calls
 * UpdatePlayingState, which plays or stops the clip named "8bitMusic_" plus the index on the
 * configured audio source. Peers do the same after deserializing.
 */
using UnityEngine;

namespace Hub
{
    public sealed class HubMusicPlayData : TerminalData
    {
        public override NetObjects.NetDataType DataType
        {
            get
            {
                return NetObjects.NetDataType.HubMusicPlay;
            }
        }

        /// <summary>
        /// The write order must match Deserialize: the int index first, then the bool.
        /// </summary>
        public override void Serialize(Transport.NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(this.Current);
            writer.Write(this.Playing);
        }

        public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            this.Current = reader.ReadInt32();
            this.Playing = reader.ReadBoolean();
        }

        public int Current;

        public bool Playing;
    }

    public class HubMusicPlay : UsableCmd<HubMusicPlayData>
    {
        [SerializeField, Header("Hub Music Play")]
        private GameObject audioSource;

        private Sound m_MusicSource;

        private Sound MusicSource
        {
            get
            {
                return this.m_MusicSource ?? (this.m_MusicSource = audioSource.GetOrAddComponent<Sound>());
            }
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            // Registers the button handler, then applies the synced state, so a peer that starts
            // up while music is on starts the current clip.
            Identity.RegisterCommandHandler<Transport.HubMusicButtonCmd>(this.ReceiveButtonCmd);
            UpdatePlayingState();
        }

        public void SendButtonCmd(HubMusicButton button)
        {
            this.SendCommand(new Transport.HubMusicButtonCmd
            {
                Button = button
            });
        }

        private void ReceiveButtonCmd(Transport.HubMusicButtonCmd cmd)
        {
            switch (cmd.Button)
            {
                case HubMusicButton.Previous:
                    this.Data.Current++;
                    break;
                case HubMusicButton.Next:
                    this.Data.Current--;
                    break;
            }

            // Previous increments and Next decrements the index. Adding c_MaxClips before the
            // modulo keeps the result non-negative: Next from 0 gives (-1 + 12) % 12 = 11, and
            // Previous from 11 gives (12 + 12) % 12 = 0.
            this.Data.Current = (this.Data.Current + HubMusicPlay.c_MaxClips) % c_MaxClips;
            SetDirty();
            UpdatePlayingState();
        }


        public override void Perform(KeyValueStorage.UID sender)
        {
            base.Perform(sender);
        }

        public override void AuthPerform(KeyValueStorage.UID sender)
        {
            base.AuthPerform(sender);
            // Each use toggles playback. The authority starts or stops the clip at once, every other
            // peer locally after syncing.
            Data.Playing = !Data.Playing;
            SetDirty();
            UpdatePlayingState();
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();
            UpdatePlayingState();
        }

        private void UpdatePlayingState()
        {
            if (Data.Playing == true)
            {
                MusicSource.LocalPlay(audioSource, "8bitMusic_" + Data.Current, 30);
            }
            else
            {
                MusicSource.LocalStop(audioSource);
            }
        }

        private const int c_MaxClips = 12;
    }


}
