/*
 * Command to play a visual effect: effect type, world point, duration, parent UID and a
 * predicted-client byte, sent after the CmdMsgBase fields.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    class VisualEffectPlayCmd : CmdMsgBase
    {
        public VisualEffectType Type;
        public Vector3 Point;
        public float Duration;
        public KeyValueStorage.UID Parent;
        public byte PredictedClient;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // The wire order is the type as one byte, the point as three floats, the duration
            // float, the packed parent UID, then the client byte. Deserialize mirrors it, and the
            // RPC variant uses the same layout.
            writer.Write((byte)Type);
            writer.Write(Point);
            writer.Write(Duration);
            writer.WritePackedUInt32((uint)Parent);
            writer.Write(PredictedClient);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Type = (VisualEffectType)reader.ReadByte();
            Point = reader.ReadVector3();
            Duration = reader.ReadSingle();
            Parent = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            PredictedClient = reader.ReadByte();
        }

        public override CustomMsgType MsgType { get { return CustomMsgType.VisualEffectPlayCmd; } }
    }
}
