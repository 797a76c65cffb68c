namespace Transport;

/// <summary>
/// Asks the actor to switch one of its effects on or off.
/// </summary>
public class ActorActivateEffectCmd : CmdMsgBase
{
    public string EffectId;
    public bool Active;

    public override CustomMsgType MsgType => CustomMsgType.ActorActivateEffectCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(EffectId);
        writer.Write(Active);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        EffectId = reader.ReadString();
        Active = reader.ReadBoolean();
    }
}
