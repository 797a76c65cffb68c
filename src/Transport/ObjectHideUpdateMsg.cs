/*
 * Names an object to hide by UID, sent with the packed variable-length encoding on both sides.
 */
using UnityEngine.Networking;

namespace Transport
{
    class ObjectHideUpdateMsg : CustomMsgBase
    {
        public uint UID;
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectHideUpdate; } }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            UID = reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32(UID);
        }
    }
}
