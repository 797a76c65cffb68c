/*
 * Base RPC that appends a packed Sender UID after the RpcMsgBase fields. Subclasses supply the
 * message type and may append more fields after it.
 */
using UnityEngine.Networking;

namespace Transport
{
    public abstract class UsablePerformRpcAbstract : RpcMsgBase
    {
        public KeyValueStorage.UID Sender;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)Sender);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Sender = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }
    }
}
