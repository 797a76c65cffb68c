/*
 * Command message describing a hit on an object: point, damage, crit and miss flags, attacker UID,
 * throw and effect flags, an item id and a list of attack effects. Serialize writes these after
 * the base fields in a fixed order, and Deserialize reads them back in that same order, rebuilding
 * each HitEffect from the stream. RequireReceiver is turned off for this message.
 */
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using UnityEngine.Networking;

namespace Transport
{
    public class ObjModelGetHitCmd : CmdMsgBase
    {
        public UnityEngine.Vector3 Point;
        public float Damage;
        public bool IsCrit;
        public bool IsMiss;
        public KeyValueStorage.UID Attacker;
        public bool IsThrowHit;
        public bool ApplyEffects;
        public bool InitiateOwnEffect;
        public string ItemId;
        public List<HitEffect> AttackEffects;
        public override bool RequireReceiver => false;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Point);
            writer.Write(Damage);
            writer.Write(IsCrit);
            writer.Write(IsMiss);
            // Attacker is a fixed four-byte uint here, read back with ReadUInt32.
            writer.Write((uint)Attacker);
            writer.Write(IsThrowHit);
            writer.Write(ApplyEffects);
            writer.Write(InitiateOwnEffect);
            writer.Write(ItemId);
            // Each effect serializes itself through the lambda passed to NetData.SerializeList.
            NetData.SerializeList(writer, AttackEffects, (w, i) => i.Serialize(w));
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Point = reader.ReadVector3();
            Damage = reader.ReadSingle();
            IsCrit = reader.ReadBoolean();
            IsMiss = reader.ReadBoolean();
            Attacker = (KeyValueStorage.UID)reader.ReadUInt32();
            IsThrowHit = reader.ReadBoolean();
            ApplyEffects = reader.ReadBoolean();
            InitiateOwnEffect= reader.ReadBoolean();
            ItemId = reader.ReadString();
            // A fresh HitEffect is made for each entry and filled from the reader; ToList then
            // turns the result into the List the field needs.
            AttackEffects = NetData.DeserializeList(reader, (r) => { var a = new HitEffect(); a.Deserialize(r); return a; }).ToList();
        }

        public override CustomMsgType MsgType => CustomMsgType.ObjModelGetHitCmd;
    }
}
