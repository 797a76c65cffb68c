/*
 * Pairs an object UID, sent as a fixed uint32, with a ushort request key. Serialize and
 * Deserialize keep that order.
 */
using UnityEngine.Networking;

namespace Transport
{
    class ObjectCreateResponseMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectCreateResponse; } }

        public uint UID;
        public ushort RequestKey;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            UID = reader.ReadUInt32();
            RequestKey = reader.ReadUInt16();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(UID);
            writer.Write(RequestKey);
        }
    }
}
