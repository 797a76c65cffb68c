/*
 * Command message carrying one target UID, sent as a packed uint after the base fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class SetFollowerTargetCmd : CmdMsgBase
    {
        public KeyValueStorage.UID TargetUID;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)TargetUID);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // ReadPackedUInt32 pairs with WritePackedUInt32, in which small values take fewer than
            // four bytes.
            TargetUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }

        public override CustomMsgType MsgType => CustomMsgType.SetFollowerTargetCmdMsg;
    }
}
