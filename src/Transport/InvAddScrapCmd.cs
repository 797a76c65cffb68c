/*
 * Command message with a scrap count and a throw's force and position, written after the base
 * fields as an int then two Vector3s.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class InvAddScrapCmd : CmdMsgBase
    {
        public int ScrapCount;
        public UnityEngine.Vector3 ThrowForce;
        public UnityEngine.Vector3 ThrowPosition;

        public override CustomMsgType MsgType => CustomMsgType.InvAddScrapCmd;


        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(ScrapCount);
            writer.Write(ThrowForce);
            writer.Write(ThrowPosition);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // Force precedes position in both methods; both are Vector3, so swapping them would
            // still parse but mix up the values.
            ScrapCount = reader.ReadInt32();
            ThrowForce = reader.ReadVector3();
            ThrowPosition = reader.ReadVector3();
        }
    }
}
