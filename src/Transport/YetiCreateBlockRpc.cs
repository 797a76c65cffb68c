using UnityEngine;

namespace Transport;

/// <summary>
/// Makes every copy of a yeti show a rock at the position.
/// </summary>
public class YetiCreateBlockRpc : RpcMsgBase
{
    public Vector3 Position;

    public override CustomMsgType MsgType => CustomMsgType.YetiCreateBlockRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(Position);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Position = reader.ReadVector3();
    }
}
