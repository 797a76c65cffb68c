/*
 * Command message carrying one lock flag for a terminal, written as a bool after the base fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class LockableTerminalSetLockCmd : CmdMsgBase
    {
        public bool Locked;

        /// <summary>
        /// Its type id differs from the RPC version that carries the same bool.
        /// </summary>
        public override CustomMsgType MsgType => CustomMsgType.LockableTerminalSetLockCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Locked);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Locked = reader.ReadBoolean();
        }
    }
}
