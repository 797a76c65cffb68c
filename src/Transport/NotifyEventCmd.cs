/*
 * Command message carrying a quest event and the sender UID; the event uses QuestEvent's static
 * serializer and the sender a fixed four-byte uint.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class NotifyEventCmd : CmdMsgBase
    {
        public QuestEvent Event;
        public KeyValueStorage.UID Sender;
        public override CustomMsgType MsgType => CustomMsgType.NotifyEventCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            QuestEvent.Serialize(Event, writer);
            writer.Write((uint)Sender);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Event = QuestEvent.Deserialize(reader);
            // Reading the sender only after QuestEvent.Deserialize keeps the stream aligned with
            // Serialize.
            Sender = (KeyValueStorage.UID)reader.ReadUInt32();
        }
    }
}
