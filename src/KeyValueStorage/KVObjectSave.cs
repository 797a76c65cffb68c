/*
 * Snapshot of a stored object for saving and transfer: UID, tile code, data bytes, prefab id,
 * format version and sleeping flag, but no owner or observers. It can be built from a master
 * object and turned back into one. It writes itself to either a BinaryWriter or a NetworkWriter.
 * Each Deserialize reads the fields in the same order as its matching Serialize writes them, so
 * each pair must change together.
 */
using UnityEngine;
using Transport;
using System.IO;

namespace KeyValueStorage
{
    public class KVObjectSave : KVObject
    {
        public readonly bool IsSleeping;

        public KVObjectSave(KVObjectMaster obj) : this(obj.UID, obj.TileCode, obj.Data, obj.PrefabId, obj.Sleeping, obj.FormatVersion) { }

        public KVObjectSave(UID uid, ushort tileCode, byte[] data, string prefabId, bool isSleeping, FormatVersion formatVersion) : base(uid, tileCode, data, prefabId, formatVersion)
        {
            IsSleeping = isSleeping;
        }

        public KVObjectMaster CreateMasterObject()
        {
            // No owner is saved, so the restored object gets ClientId.Invalid as its owner and
            // starts with no observers.
            return new KVObjectMaster(UID, TileCode, Data, ClientId.Invalid, PrefabId, IsSleeping, FormatVersion);
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write((uint)UID);
            writer.Write(TileCode);
            // In the binary form a 32-bit length comes before the bytes; Deserialize reads it
            // first to know how many bytes to take.
            writer.Write(Data.Length);
            writer.Write(Data);
            writer.Write(PrefabId);
            writer.Write((byte)FormatVersion);
            writer.Write(IsSleeping);
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write((uint)UID);
            writer.Write(TileCode);
            // WriteBytesFull is read back by ReadBytesAndSize in the network Deserialize.
            writer.WriteBytesFull(Data);
            writer.Write(PrefabId);
            writer.Write((byte)FormatVersion);
            writer.Write(IsSleeping);
        }

        public static KVObjectSave Deserialize(BinaryReader reader)
        {
            // Field order must match Serialize(BinaryWriter) exactly: UID, tile code, length and
            // data, prefab id, format byte, sleeping flag.
            UID uid = (UID)reader.ReadUInt32();
            ushort tileCode = reader.ReadUInt16();
            int dataLen = reader.ReadInt32();
            byte[] data = reader.ReadBytes(dataLen);
            string prefabId = reader.ReadString();
            FormatVersion formatVersion = (FormatVersion)reader.ReadByte();
            bool isSleeping = reader.ReadBoolean();
            return new KVObjectSave(uid, tileCode, data, prefabId, isSleeping, formatVersion);
        }

        public static KVObjectSave Deserialize(NetworkReader reader)
        {
            UID uid = (UID)reader.ReadUInt32();
            ushort tileCode = reader.ReadUInt16();
            byte[] data = reader.ReadBytesAndSize();
            string prefabId = reader.ReadString();
            FormatVersion formatVersion = (FormatVersion)reader.ReadByte();
            bool isSleeping = reader.ReadBoolean();
            return new KVObjectSave(uid, tileCode, data, prefabId, isSleeping, formatVersion);
        }
    }
}
