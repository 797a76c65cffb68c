/*
 * Carries only a ushort transaction key, written and read right after the base message data.
 */
using KeyValueStorage;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    class TransactionFinishRequestMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.TransactionFinishRequest; } }

        public ushort Key;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Key = reader.ReadUInt16();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Key);
        }
    }
}
