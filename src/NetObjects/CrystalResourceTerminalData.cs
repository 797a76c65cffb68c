/*
 * Saved and synced data for a crystal terminal: the last checked night number and a list of
 * phantom UIDs, both placed after the base terminal fields. Each UID is written as a packed
 * unsigned 32-bit integer through the shared list helpers, and Deserialize reads the same fields
 * in the same order, assigning a freshly read list.
 */
using System;
using System.Collections.Generic;
using NetObjects;
using Transport;
using UnityEngine;
using Random = System.Random;
using UID = KeyValueStorage.UID;

namespace NetObjects
{
    public class CrystalResourceTerminalData : NewTerminalData
    {
        public  int LastCheckedNight;
        public List<UID> Phantoms = new List<UID>();
        public override NetDataType DataType { get { return NetDataType.CrystalResourceTerminalData; } }

        public override void Serialize (NetworkWriter writer) {
            base.Serialize(writer);
            writer.Write(LastCheckedNight);
            SerializeList(writer, Phantoms, (w, i) => w.WritePackedUInt32((UInt32)i));
        }

        public override void Deserialize (NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) {
            base.Deserialize(reader, formatVersion);
            LastCheckedNight = reader.ReadInt32();
            Phantoms = DeserializeList(reader, r => (UID)r.ReadPackedUInt32());
        }
    }
}
