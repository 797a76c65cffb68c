/*
 * RPC counterpart of the visual effect command, with identical fields and wire layout, but built
 * on RpcMsgBase instead of CmdMsgBase.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    class VisualEffectPlayRpc : RpcMsgBase
    {
        public VisualEffectType Type;
        public Vector3 Point;
        public float Duration;
        public KeyValueStorage.UID Parent;
        public byte PredictedClient;

        public override CustomMsgType MsgType { get { return CustomMsgType.VisualEffectPlayRpc; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // Type is narrowed to a byte, Point goes as three floats and Parent uses the packed
            // encoding. Change this order only together with Deserialize.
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
    }
}
