/*
 * Command message describing a hit: the receiver UID, the hit point and five flags about effects,
 * strength, miss and critical eligibility. Serialize writes the receiver as a packed uint, the
 * point as a Vector3 and the flags as bools, and Deserialize reads them in the same order.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ObjModelHitCmd : CmdMsgBase
    {
        public KeyValueStorage.UID HitReceiver;
        public UnityEngine.Vector3 Point;
        public bool ApplyEffects;
        public bool InitiaterOwnEffect;
        public bool Strong;
        public bool IsMiss;
        public bool CanReceiveCriticalHit;

        public override CustomMsgType MsgType => CustomMsgType.ObjModelHitCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)HitReceiver);
            writer.Write(Point);
            writer.Write(ApplyEffects);
            writer.Write(InitiaterOwnEffect);
            writer.Write(Strong);
            writer.Write(IsMiss);
            writer.Write(CanReceiveCriticalHit);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            HitReceiver = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            Point = reader.ReadVector3();
            ApplyEffects = reader.ReadBoolean();
            InitiaterOwnEffect = reader.ReadBoolean();
            Strong = reader.ReadBoolean();
            IsMiss = reader.ReadBoolean();
            // The five bools are told apart only by position, so adding or reordering one needs
            // the same change in both methods.
            CanReceiveCriticalHit = reader.ReadBoolean();
        }
    }
}
