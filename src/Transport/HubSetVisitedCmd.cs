/*
 * Command message carrying one player UID, sent in the packed variable-length form after the base
 * fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class HubSetVisitedCmd : CmdMsgBase
    {
        public KeyValueStorage.UID PlayerUID;

        public override CustomMsgType MsgType => CustomMsgType.HubSetVisitedCmdMsg;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)PlayerUID);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // Must use ReadPackedUInt32 to match WritePackedUInt32; a plain ReadUInt32 would
            // misread the stream.
            PlayerUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }
    }
}
