/*
 * Synced state for Collapse holding only the Timeout timestamp, written and read as a single
 * float, so both methods must keep the same order.
 */
using Transport;

namespace SideQuest1
{
    public class CollapseData : NetObjects.NetData
    {
        public override NetObjects.NetDataType DataType => NetObjects.NetDataType.CollapseData;
        public float Timeout;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Timeout);
        }
        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            Timeout = reader.ReadSingle();
        }

    }
}
