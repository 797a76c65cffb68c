/*
 * Command carrying a tutorial event type and a string value after the CmdMsgBase fields.
 */
using NetObjects;
using UnityEngine.Networking;

namespace Transport
{
    public class NotifyTutorialCmd : CmdMsgBase
    {
        public TutorialEventType Type;
        public string Value;

        public override CustomMsgType MsgType { get { return CustomMsgType.NotifyTutorialCmd; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // The event type travels as a 32-bit int and is cast back to the enum in Deserialize,
            // followed by the string.
            writer.Write((int)Type);
            writer.Write(Value);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Type = (TutorialEventType)reader.ReadInt32();
            Value = reader.ReadString();
        }
    }
}
