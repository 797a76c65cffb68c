/*
 * Command message naming a quest, the completion state to force on it and the sender UID, written
 * after the base fields as a string, a byte and a fixed four-byte uint.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ForceChangeQuestStateCmd : CmdMsgBase
    {
        public string QuestID;
        public CompletionState State;
        public KeyValueStorage.UID Sender;
        public override CustomMsgType MsgType => CustomMsgType.ForceChangeQuestStateCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(QuestID);
            writer.Write((byte)State);
            // Sender uses the plain four-byte form here, not the packed one, so Deserialize must
            // read it with ReadUInt32.
            writer.Write((uint)Sender);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            QuestID = reader.ReadString();
            State = (CompletionState)reader.ReadByte();
            Sender = (KeyValueStorage.UID)reader.ReadUInt32();
        }
    }
}
