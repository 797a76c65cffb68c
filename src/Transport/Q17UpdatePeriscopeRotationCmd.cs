/*
 * Command carrying a periscope rotation as a Quaternion after the base command fields.
 */
using UnityEngine;

namespace Transport;

public class Q17UpdatePeriscopeRotationCmd : CmdMsgBase
{
    public Quaternion Rotation;

    public override CustomMsgType MsgType => CustomMsgType.Q17UpdatePeriscopeRotationCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // Uses the compressed quaternion form, so the reader has to use the matching
        // ReadQuaternionCompressed.
        writer.WriteQuaternionCompressed(Rotation);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Rotation = reader.ReadQuaternionCompressed();
    }
}
