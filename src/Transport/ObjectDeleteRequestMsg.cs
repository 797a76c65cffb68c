/*
 * Requests deletion of an object by a fixed uint32 UID, with a ForceDelete flag, read back in the
 * order written.
 */
using UnityEngine.Networking;

namespace Transport
{
    class ObjectDeleteRequestMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectDeleteRequest; } }

        public uint UID;
        public bool ForceDelete;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            UID = reader.ReadUInt32();
            ForceDelete = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(UID);
            writer.Write(ForceDelete);
        }
    }
}
