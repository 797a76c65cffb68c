namespace Transport;

/// <summary>
/// Asks the actor to add (Add true) or remove a hit effect of the given activation and target.
/// </summary>
public class ActorAddOrRemoveHitEffectCmd : CmdMsgBase
{
    public HitEffect HitEffect;
    public HitEffectActivation Activation;
    public HitEffectTarget Target;
    public bool Add;

    public override CustomMsgType MsgType => CustomMsgType.ActorAddOrRemoveHitEffect;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        HitEffect.Serialize(writer);
        writer.Write((byte)Activation);
        writer.Write((byte)Target);
        writer.Write(Add);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        HitEffect = new HitEffect();
        HitEffect.Deserialize(reader);
        Activation = (HitEffectActivation)reader.ReadByte();
        Target = (HitEffectTarget)reader.ReadByte();
        Add = reader.ReadBoolean();
    }
}
