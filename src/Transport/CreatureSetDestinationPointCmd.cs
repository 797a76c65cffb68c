/*
 * Command message with one destination point after the base fields, read back by ReadVector3 as
 * three floats in x, y, z order.
 */
using UnityEngine;

namespace Transport;

/// <summary>
/// Sends a creature to a point.
/// </summary>
public class CreatureSetDestinationPointCmd : CmdMsgBase
{
    public Vector3 DestinationPoint;

    public override CustomMsgType MsgType => CustomMsgType.CreatureSetDestinationPointCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(DestinationPoint);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        DestinationPoint = reader.ReadVector3();
    }
}
