/*
 * Carries a ping's send time back as a single float after the base message data.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class PongMsg : CustomMsgBase
    {
        /// <summary>
        /// The send time of the corresponding ping message.
        /// </summary>
        public float SendTime;

        public override CustomMsgType MsgType { get { return CustomMsgType.Pong; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(SendTime);
        }

        /// <summary>
        /// Reads the float from the same position where Serialize writes it.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            SendTime = reader.ReadSingle();
        }
    }
}
