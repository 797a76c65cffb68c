/*
 * Command message carrying a creature UID, a tame action and a creature name, written after the
 * base fields as a packed uint, a byte and a string.
 */
using System;
using UnityEngine.Networking;

namespace Transport
{
    public class TameCmd : CmdMsgBase
    {
        public TameAction Action;
        public KeyValueStorage.UID CreatureUID;
        public string CreatureName;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // The UID goes first on the wire even though Action is declared first; Deserialize
            // follows the wire order.
            writer.WritePackedUInt32((uint)CreatureUID);
            writer.Write((byte)Action);
            writer.Write(CreatureName);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            CreatureUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            Action = (TameAction)reader.ReadByte();
            CreatureName = reader.ReadString();
        }

        public override CustomMsgType MsgType => CustomMsgType.TameCmdMsg;
    }
}
