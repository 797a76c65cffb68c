/*
 * Command carrying one On flag, serialized as a boolean after the base command fields and read
 * back in that order.
 */
namespace Transport;

class DarkMatterAlertCmd : CmdMsgBase
{
    public bool On;

    public override CustomMsgType MsgType => CustomMsgType.DarkMatterAlertCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.On);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        this.On = reader.ReadBoolean();
    }
}
