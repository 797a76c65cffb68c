/*
 * Synced data holding a sender UID. It is written as a packed unsigned 32-bit integer and cast
 * back to UID on read, so the two casts must stay paired.
 */
using Transport;

namespace SideQuest1
{
    public class TurretData : NetObjects.NetData
    {
        public override NetObjects.NetDataType DataType => NetObjects.NetDataType.TurretData;
        public KeyValueStorage.UID SenderUID;

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)SenderUID);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            SenderUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();

        }
    }
}
