/*
 * RPC message whose payload is a byte array of a chosen size, sent length-prefixed after the base
 * fields, with RequireReceiver turned off.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class GarbageRpc : RpcMsgBase
    {
        public byte[] Garbage;

        public override CustomMsgType MsgType => CustomMsgType.GarbageRpc;

        public override bool RequireReceiver => false;

        public GarbageRpc()
        {
        }

        /// <summary>
        /// Builds a payload of the given length filled with zeros; size 64 gives 64 zero bytes.
        /// </summary>
        public GarbageRpc(int size)
        {
            Garbage = new byte[size];
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WriteBytesFull(Garbage);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Garbage = reader.ReadBytesAndSize();
        }
    }
}
