/*
 * Command carrying one Active flag, written as a boolean after the base command fields and read
 * back in the same order.
 */
namespace Transport;

class ActivatableTerminalActivateCmd : CmdMsgBase
{
    public bool Active;

    public override CustomMsgType MsgType => CustomMsgType.ActivatableTerminalActivateCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(Active);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Active = reader.ReadBoolean();
    }
}
