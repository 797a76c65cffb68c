/*
 * Command message carrying the UID of a map object to unregister, sent as a packed uint after the
 * base fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class UnregisterMapObjectCmd : CmdMsgBase
    {
        public KeyValueStorage.UID UID;

        public override CustomMsgType MsgType => CustomMsgType.UnregisterMapObjectCmdMsg;


        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)UID);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // Read with the packed reader to match the writer.
            UID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }
    }
}
