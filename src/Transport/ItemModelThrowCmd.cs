/*
 * Command message carrying a throw force, the sender UID and an attack flag, written after the
 * base fields as a Vector3, a fixed four-byte uint and a bool.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ItemModelThrowCmd : CmdMsgBase
    {
        public UnityEngine.Vector3 Force;
        public KeyValueStorage.UID Sender;
        public bool Attack;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Force);
            writer.Write((uint)Sender);
            writer.Write(Attack);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Force = reader.ReadVector3();
            // Plain ReadUInt32 matches the unpacked Write((uint)) in Serialize.
            Sender = (KeyValueStorage.UID)reader.ReadUInt32();
            Attack = reader.ReadBoolean();
        }

        public override CustomMsgType MsgType => CustomMsgType.ItemModelThrowCmd;
    }
}
