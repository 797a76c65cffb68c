namespace Transport;

/// <summary>
/// Asks the actor to add an effect; DontStack keeps an effect it already has from stacking.
/// </summary>
public class ActorAddEffectCmd : CmdMsgBase
{
    public string EffectId;
    public bool DontStack;

    public override CustomMsgType MsgType => CustomMsgType.ActorAddEffectCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(EffectId);
        writer.Write(DontStack);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        EffectId = reader.ReadString();
        DontStack = reader.ReadBoolean();
    }
}
