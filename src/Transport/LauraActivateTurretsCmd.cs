/*
 * Command carrying an Active flag, written as one boolean after the base command fields and read
 * back in order.
 */
namespace Transport;

class LauraActivateTurretsCmd : CmdMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.LauraActivateTurretsCmd;

    public bool Active;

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
