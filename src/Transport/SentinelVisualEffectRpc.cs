using UnityEngine;

namespace Transport;

/// <summary>
/// RPC describing a sentinel effect: after the Receiver id it carries the effect type as one byte,
/// an Activate flag and a Vector3 target.
/// </summary>
public class SentinelVisualEffectRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.SentinelVisualEffectRpc;

    public SentinelEffectType Type;

    public bool Activate;

    public Vector3 Target;

    /// <summary>
    /// Deserialize comes before Serialize in the file, but both keep the same order of Type,
    /// Activate, Target.
    /// </summary>
    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        // The byte is cast to SentinelEffectType without a check, so a value outside the enum
        // passes through as is.
        this.Type = (SentinelEffectType)reader.ReadByte();
        this.Activate = reader.ReadBoolean();
        this.Target = reader.ReadVector3();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write((byte)this.Type);
        writer.Write(this.Activate);
        writer.Write(this.Target);
    }
}
