using Transport;

namespace NetObjects
{
    /// <summary>
    /// Synced state of a barrel flame zone, written as one byte.
    /// </summary>
    public class BarrelFlameZoneData : NetData
    {
        public BarrelFlameZoneState State;

        public override NetDataType DataType => NetDataType.BarrelFlameZoneData;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((byte)State);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            State = (BarrelFlameZoneState)reader.ReadByte();
        }
    }
}
