/*
 * Reports the outcome of deleting an object: the fixed uint32 UID and an ObjectDeleteResult.
 */
using UnityEngine.Networking;

namespace Transport
{
    class ObjectDeleteResponseMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectDeleteResponse; } }

        public uint UID;
        public ObjectDeleteResult Result;
        
        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            UID = reader.ReadUInt32();
            // The result is narrowed to one byte on write, and here that byte is cast back to the
            // enum.
            Result = (ObjectDeleteResult)reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(UID);
            writer.Write((byte)Result);
        }
    }
}
