/*
 * Describes a created object: UID, tile code, data, authority and visibility flags, prefab id and
 * format version.
 */
using KeyValueStorage;
using UnityEngine.Networking;

namespace Transport
{
    class ObjectCreateUpdateMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectCreateUpdate; }
        }
        public uint UID;
        public ushort TileCode;
        public byte[] Data;
        public bool Authority;
        public bool Visible;
        public string PrefabId;
        public FormatVersion FormatVersion;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            UID = reader.ReadUInt32();
            TileCode = reader.ReadUInt16();
            // The wire order is UID, tile code, data, the two flags, prefab id, then the format
            // version byte. This differs from the field declaration order, so Serialize and
            // Deserialize must be edited together.
            Data = reader.ReadBytesAndSize();
            Authority = reader.ReadBoolean();
            Visible = reader.ReadBoolean();
            PrefabId = reader.ReadString();
            FormatVersion = (FormatVersion)reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(UID);
            writer.Write(TileCode);
            writer.WriteBytesFull(Data);
            writer.Write(Authority);
            writer.Write(Visible);
            writer.Write(PrefabId);
            writer.Write((byte)FormatVersion);
            
        }
    }
}
