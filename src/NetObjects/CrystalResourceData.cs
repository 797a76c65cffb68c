/*
 * Network data for a crystal resource that adds one state byte, written and read after the base
 * resource fields, so both methods must keep that order.
 */
using NetObjects;
using Transport;

namespace NetObjects
{
    public class CrystalResourceData : BaseResourceData
    {
        public byte State = 0;

        public override NetDataType DataType { get { return NetDataType.CrystalResourceTerminalData; } }

        public override void Serialize (NetworkWriter writer) {
            base.Serialize(writer);
            writer.Write(State);
        }

        public override void Deserialize (NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) {
            base.Deserialize(reader, formatVersion);
            State = reader.ReadByte();
        }
    }
}
