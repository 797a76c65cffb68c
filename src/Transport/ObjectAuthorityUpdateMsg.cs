/*
 * Pairs an object UID with an authority flag.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ObjectAuthorityUpdateMsg : CustomMsgBase
    {
        public uint UID;
        public bool Authority;

        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectAuthorityUpdate; } }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // Unlike several sibling messages, the UID here is a fixed four-byte uint32 rather
            // than packed, on both the read and write sides.
            UID = reader.ReadUInt32();
            Authority = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(UID);
            writer.Write(Authority);
        }
    }
}
