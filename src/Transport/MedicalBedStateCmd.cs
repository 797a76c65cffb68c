/*
 * Command message carrying a position and a rotation, written after the base fields as a Vector3
 * then a Quaternion and read back in that order.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class MedicalBedStateCmd : CmdMsgBase
    {

        public UnityEngine.Vector3 Position;
        public UnityEngine.Quaternion Rotation;

        public override CustomMsgType MsgType => CustomMsgType.MedicalBedStateCmd;


        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Position);
            writer.Write(Rotation);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Position = reader.ReadVector3();
            // Rotation comes after Position on both sides.
            Rotation = reader.ReadQuaternion();
        }
    }
}
