/*
 * Synced missile state appended after the base item data. TimeLeft holds the removal timestamp and
 * IsExploded stops a second explosion. Deserialize must read the fields in the same order
 * Serialize writes them.
 */
using Transport;

namespace SideQuest1
{
    public class MissileData : ItemModelData
    {
        public override NetObjects.NetDataType DataType => NetObjects.NetDataType.MissleData;
        public float TimeLeft;
        public bool IsExploded;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(TimeLeft);
            writer.Write(IsExploded);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            TimeLeft = reader.ReadSingle();
            IsExploded = reader.ReadBoolean();
        }
    }
}
