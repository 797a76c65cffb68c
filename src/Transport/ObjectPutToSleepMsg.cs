/*
 * Names an object to put to sleep by UID, written and read with the packed variable-length
 * encoding.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    public class ObjectPutToSleepMsg : CustomMsgBase
    {
        public uint UID;

        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectPutToSleep; } }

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
