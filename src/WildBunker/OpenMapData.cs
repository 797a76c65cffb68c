/*
 * Network data for OpenMap carrying the Opened flag. Serialize and Deserialize must handle it
 * after the base fields, in the same order, so the reader stays aligned with the writer.
 */
using Transport;

namespace WildBunker
{
    public class OpenMapData : UsableData
    {
        public bool Opened;

        public override NetObjects.NetDataType DataType => NetObjects.NetDataType.OpenMap;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Opened);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            Opened = reader.ReadBoolean();
        }
    }
}
