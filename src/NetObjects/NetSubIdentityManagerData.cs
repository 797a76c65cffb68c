/*
 * Network data for a sub-identity manager: a map from 16-bit sub ids to UIDs, written and read in
 * the same field order.
 */
using System.Collections.Generic;
using Transport;
using KeyValueStorage;

namespace NetObjects
{
    public class NetSubIdentityManagerData : NetData
    {
        public override NetDataType DataType
        {
            get { return NetDataType.NetSubidentityManager; }
        }

        public Dictionary<ushort, UID> SubUIDs = new Dictionary<ushort, UID>();

        /// <summary>
        /// Replaces the whole map, reading each key as a UInt16 and each UID as a packed uint32 to
        /// match Serialize.
        /// </summary>
        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            SubUIDs = DeserializeDictionary(
                reader,
                r => r.ReadUInt16(),
                r => (UID)r.ReadPackedUInt32()
            );
        }

        public override void Serialize(NetworkWriter writer)
        {
            SerializeDictionary(
                writer,
                SubUIDs,
                (w, k) => w.Write(k),
                (w, v) => w.WritePackedUInt32((uint)v)
            );
        }
    }
}
