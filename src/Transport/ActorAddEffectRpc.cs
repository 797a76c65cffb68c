using KeyValueStorage;

namespace Transport;

/// <summary>
/// Tells every copy of the actor that an effect was added. Effect must be set before sending.
/// </summary>
public class ActorAddEffectRpc : RpcMsgBase
{
    public Effect Effect;

    public override CustomMsgType MsgType => CustomMsgType.ActorAddEffectRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        Effect.Serialize(writer);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Effect = new Effect();
        // Read in the v0_12_10 effect format, as ActorRemoveEffectRpc does.
        Effect.Deserialize(reader, FormatVersion.v0_12_10);
    }
}
