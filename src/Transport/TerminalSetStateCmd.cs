/*
 * Command carrying a TerminalState after the base command fields, sent as one byte, so only values
 * 0 to 255 survive; the byte is cast back without validation.
 */
namespace Transport
{
    class TerminalSetStateCmd : CmdMsgBase
    {
        public TerminalState State;

        public override CustomMsgType MsgType => CustomMsgType.TerminalSetStateCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write((byte)State);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            State = (TerminalState)reader.ReadByte();
        }
    }
}
