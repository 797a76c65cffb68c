namespace Transport;

/// <summary>
/// Asks the aura holder to remove the aura with this id.
/// </summary>
public class RemoveAuraCmd : CmdMsgBase
{
    public string Id;

    public override CustomMsgType MsgType => CustomMsgType.ActorRemoveAuraCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Id);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Id = reader.ReadString();
    }
}
