/*
 * Replicated payload for SentinelDataHolder: a flag that is false by default and a UID list that
 * starts empty.
 */
using System.Collections.Generic;
using KeyValueStorage;
using Transport;


namespace NetObjects
{
    public class SentinelDataHolderData : NetData
    {
        public bool HittedByElectricity = false;
        
        public List<UID> Smokeguys = new List<UID>();
        
        public override NetDataType DataType => NetDataType.SentinelDataHolderData;

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            HittedByElectricity = reader.ReadBoolean();
            // The read order must match Serialize: the boolean first, then the list with each UID
            // as a packed unsigned 32-bit value; formatVersion is ignored.
            Smokeguys = DeserializeList(reader, r => (UID) r.ReadPackedUInt32());
        }
        
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(HittedByElectricity);
            SerializeList(writer, Smokeguys, (w, i) => w.WritePackedUInt32((uint)i));
        }
    }
}
