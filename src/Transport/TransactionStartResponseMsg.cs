/*
 * Carries a ushort key and a success flag, written and read in that order.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    class TransactionStartResponseMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.TransactionStartResponse; } }

        public ushort Key;
        public bool Success;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Key = reader.ReadUInt16();
            Success = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Key);
            writer.Write(Success);
        }
    }
}
