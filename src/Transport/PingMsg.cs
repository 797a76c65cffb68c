using UnityEngine.Networking;

namespace Transport
{
    public class PingMsg : CustomMsgBase
    {
        /// <summary>
        /// The time (in seconds) when this ping was sent from the client.
        /// </summary>
        public float SendTime;

        public override CustomMsgType MsgType { get { return CustomMsgType.Ping; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // Sent back unchanged in PongMsg so the sender can compute round-trip time.
            writer.Write(SendTime);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            SendTime = reader.ReadSingle();
        }
    }
}
