/*
 * Command message naming a quest to force-complete and the sender UID, written after the base
 * fields in the same order Deserialize reads them.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ForceCompleteQuestCmd : CmdMsgBase
    {
        public string QuestID;
        public KeyValueStorage.UID Sender;

        public override CustomMsgType MsgType => CustomMsgType.ForceCompleteQuest;
        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            QuestID = reader.ReadString();
            Sender = (KeyValueStorage.UID)reader.ReadUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(QuestID);
            // Fixed four-byte uint, matched by ReadUInt32 on the reading side.
            writer.Write((uint)Sender);
        }
    }
}
