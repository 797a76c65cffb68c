namespace Transport;

/// <summary>
/// Starts the delayed-death effect of an explosive mutant at the given world time.
/// </summary>
public class ExplosiveMutantEffectRpc : RpcMsgBase
{
    public float StartTime;

    public override CustomMsgType MsgType => CustomMsgType.ExplosiveMutantEffectRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(StartTime);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        StartTime = reader.ReadSingle();
    }
}
