/*
 * Synced state of the explosive junk pile: the base terminal fields followed by BurningTimeout as
 * a single float. Serialize and Deserialize must keep this order. The timeout starts at -1 until
 * Burning sets it.
 */
using System;
using KeyValueStorage;
using Transport;
using UnityEngine;
using Random = UnityEngine.Random;
using UID = KeyValueStorage.UID;

namespace NetObjects
{
    public class ExplosiveJunkpileData : NewTerminalData
    {
        public float BurningTimeout = -1f;

        public override NetDataType DataType
        {
            get { return NetDataType.NewBarrelFlameZoneData; }
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(BurningTimeout);
        }

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            BurningTimeout = reader.ReadSingle();
        }
    }
}
