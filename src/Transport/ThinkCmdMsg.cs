/*
 * Command message carrying a think id, a once flag, a subtitles flag and a speaker name key,
 * written after the base fields in that order.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ThinkCmdMsg : CmdMsgBase
    {
        public string ThinkId;
        /// <summary>
        /// Once defaults to true on new instances; the received value overwrites it.
        /// </summary>
        public bool Once = true;
        public bool WithSubs;
        public string SpeakerNameKey;

        public override CustomMsgType MsgType => CustomMsgType.ThinkCmdMsg;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(ThinkId);
            writer.Write(Once);
            writer.Write(WithSubs);
            writer.Write(SpeakerNameKey);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            ThinkId = reader.ReadString();
            Once = reader.ReadBoolean();
            WithSubs = reader.ReadBoolean();
            SpeakerNameKey = reader.ReadString();
        }
    }
}
