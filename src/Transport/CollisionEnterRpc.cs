using UnityEngine;

namespace Transport;

/// <summary>
/// Tells every copy of a thrown object where it hit.
/// </summary>
public class CollisionEnterRpc : RpcMsgBase
{
    public Vector3 collisionPosition;

    public override CustomMsgType MsgType => CustomMsgType.CollisionEnterRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(collisionPosition);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        collisionPosition = reader.ReadVector3();
    }
}
