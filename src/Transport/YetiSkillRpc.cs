using UnityEngine;

namespace Transport;

/// <summary>
/// Makes every copy of a yeti power up or jump at the target.
/// </summary>
public class YetiSkillRpc : RpcMsgBase
{
    public Vector3 Target;
    public bool IsPowerUp;

    public override CustomMsgType MsgType => CustomMsgType.YetiSkillRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Target);
        writer.Write(IsPowerUp);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Target = reader.ReadVector3();
        IsPowerUp = reader.ReadBoolean();
    }
}
