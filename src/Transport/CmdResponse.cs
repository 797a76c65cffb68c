namespace Transport
{
    /// <summary>
    /// The client's answer to a command the server routed to it: the command's CmdServerKey and
    /// whether the client's store took it.
    /// </summary>
    public class CmdResponse : CustomMsgBase
    {
        public ushort CmdKey;
        public CmdResult Result;

        public override CustomMsgType MsgType => CustomMsgType.CmdResponse;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            CmdKey = reader.ReadUInt16();
            Result = (CmdResult)reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(CmdKey);
            writer.Write((byte)Result);
        }
    }
}
