/*
 * Command carrying a StateID string, written after the base command fields and read back in the
 * same order.
 */
namespace Transport;

class NewTerminalSetStateCmd : CmdMsgBase
{
    public string StateID;

    public override CustomMsgType MsgType => CustomMsgType.NewTerminalSetStateCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(this.StateID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        this.StateID = reader.ReadString();
    }
}
