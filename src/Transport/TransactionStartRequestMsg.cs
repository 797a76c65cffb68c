/*
 * Carries a ushort key and an array of object UIDs, each sent as a fixed uint32.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    class TransactionStartRequestMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.TransactionStartRequest; } }

        public ushort Key;
        public uint[] UIDs;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Key = reader.ReadUInt16();
            UIDs = Enumerable.Range(0, reader.ReadByte()).Select(_ => reader.ReadUInt32()).ToArray();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Key);
            // The count goes out as one byte, so the reader sees a value from 0 to 255. For three
            // UIDs, the stream holds a count byte of 3 then twelve bytes of UIDs, and Deserialize
            // reads that many uint32s into a new array.
            writer.Write((byte)UIDs.Length);
            foreach (var uid in UIDs)
                writer.Write(uid);
        }
    }
}
