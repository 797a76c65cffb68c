namespace Transport;

/// <summary>
/// Command carrying one FriendlyFire flag, serialized as a boolean after the base command fields
/// and read in the same order.
/// </summary>
public class SetCreatureFriendlyFireCmd : CmdMsgBase
{
    public bool FriendlyFire;

    public override CustomMsgType MsgType => CustomMsgType.SetCreatureFriendlyFireCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(FriendlyFire);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        FriendlyFire = reader.ReadBoolean();
    }
}
