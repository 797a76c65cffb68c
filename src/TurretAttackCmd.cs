/*
 * A command carrying a turret's aim point as a Vector3, written after the base command fields and
 * read back in the same order.
 */
using Transport;
using UnityEngine;

public class TurretAttackCmd : CmdMsgBase
{
    public Vector3 AimPoint;

    public override CustomMsgType MsgType => CustomMsgType.TurretAttackCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(AimPoint);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        AimPoint = reader.ReadVector3();
    }
}
