/*
 * RPC message carrying a hit point, crit and miss flags and a damage value, written after the base
 * fields in that order.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ObjModelGetHitRpc : RpcMsgBase
    {
        public UnityEngine.Vector3 Point;
        public bool IsCrit;
        public bool IsMiss;
        public float Damage;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Point);
            writer.Write(IsCrit);
            writer.Write(IsMiss);
            // Damage goes last here, unlike the command form, where it follows the point; each
            // class's reader matches only its own writer.
            writer.Write(Damage);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Point = reader.ReadVector3();
            IsCrit = reader.ReadBoolean();
            IsMiss = reader.ReadBoolean();
            Damage = reader.ReadSingle();
        }

        public override CustomMsgType MsgType => CustomMsgType.ObjModelGetHitRpc;
    }
}
