namespace Transport;

/// <summary>
/// Asks the aura holder to add an aura. Aura must be set before sending.
/// </summary>
public class AddAuraCmd : CmdMsgBase
{
    public AuraEffect Aura;

    public override CustomMsgType MsgType => CustomMsgType.ActorAddAuraCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        Aura.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Aura = new AuraEffect();
        Aura.Deserialize(reader);
    }
}
