/*
 * Command message carrying a player UID and a position, written after the base fields as a packed
 * uint then a Vector3.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ShowDeathPlaceIconCmd : CmdMsgBase
    {
        public KeyValueStorage.UID PlayerUID;
        public UnityEngine.Vector3 Position;

        public override CustomMsgType MsgType => CustomMsgType.ShowDeathPlaceIconCmd;


        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)PlayerUID);
            writer.Write(Position);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            PlayerUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            // Position is read after the packed UID, whose byte length varies, so this order must
            // not change.
            Position = reader.ReadVector3();
        }
    }
}
