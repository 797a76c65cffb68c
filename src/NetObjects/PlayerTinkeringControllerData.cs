/*
 * Synced tinkering state: the pending timeout and the UID of the object that requested tinkering.
 * The requestor is written first as a packed unsigned integer and the timeout second as a float,
 * and Deserialize reads them in that order.
 */
using System;
using KeyValueStorage;
using Transport;

namespace NetObjects
{
    public class PlayerTinkeringControllerData : NetData
    {
        public float TinkeringTimeout = -1;
        public UID TinkeringRequestor;
        public override NetDataType DataType { get { return NetDataType.PlayerTinkeringControllerData; } }

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            // Data saved before this format version has no tinkering fields, so the defaults stay:
            // a timeout of -1 and a default requestor.
            if (formatVersion >= FormatVersion.AddedPlayerTinkeringController)
            {
                TinkeringRequestor = (UID) reader.ReadPackedUInt32();
                TinkeringTimeout = reader.ReadSingle();
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((UInt32) TinkeringRequestor);
            writer.Write(TinkeringTimeout);
        }
    }
}
