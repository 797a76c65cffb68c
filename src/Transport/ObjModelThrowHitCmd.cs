/*
 * Command message for a hit by a thrown item: receiver UID as a packed uint, hit point, item id
 * string and a miss flag, written after the base fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ObjModelThrowHitCmd : CmdMsgBase
    {
        public KeyValueStorage.UID HitReceiver;
        public UnityEngine.Vector3 Point;
        public string ItemId;
        public bool IsMiss;

        public override CustomMsgType MsgType => CustomMsgType.ObjModelThrowHitCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)HitReceiver);
            writer.Write(Point);
            writer.Write(ItemId);
            writer.Write(IsMiss);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            HitReceiver = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            Point = reader.ReadVector3();
            ItemId = reader.ReadString();
            // Reads mirror the write order, ending with the miss flag.
            IsMiss = reader.ReadBoolean();
        }
    }
}
