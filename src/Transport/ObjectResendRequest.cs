/*
 * Asks for an object to be resent by UID, which uses the packed variable-length encoding on both
 * sides.
 */
using UnityEngine.Networking;

namespace Transport
{
    class ObjectResendRequest : CustomMsgBase
    {
        public uint UID;
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectResendRequest;
            }
        }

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
