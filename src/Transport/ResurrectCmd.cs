/*
 * Command message carrying the resurrector's UID and two flags, after-revive and force, written
 * after the base fields as a packed uint then two bools.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ResurrectCmd : CmdMsgBase
    {
        public KeyValueStorage.UID ResurrectorUID;
        public bool IsAfterRevive;
        public bool Force;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)ResurrectorUID);
            writer.Write(IsAfterRevive);
            writer.Write(Force);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            ResurrectorUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            IsAfterRevive = reader.ReadBoolean();
            // The two bools are told apart only by order, so IsAfterRevive must stay before Force
            // in both methods.
            Force = reader.ReadBoolean();
        }

        public override CustomMsgType MsgType => CustomMsgType.PlayerResurrectCmdMsg;
    }
}
