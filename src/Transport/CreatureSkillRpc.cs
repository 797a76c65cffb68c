namespace Transport;

/// <summary>
/// Tells every copy of a creature which skill it used: the one for a visible target or the other.
/// </summary>
public class CreatureSkillRpc : RpcMsgBase
{
    public bool CanSeeTarget;

    public override CustomMsgType MsgType => CustomMsgType.CreatureSkillRpcMsg;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(CanSeeTarget);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        CanSeeTarget = reader.ReadBoolean();
    }
}
