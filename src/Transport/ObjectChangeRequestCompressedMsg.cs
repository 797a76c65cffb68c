/*
 * Carries a compressed change request for one object: its UID, tile code, one-byte data format
 * version, a diff payload and a checksum payload.
 */
using KeyValueStorage;
using UnityEngine.Networking;

namespace Transport
{
    class ObjectChangeRequestCompressedMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectChangeRequestCompressed; } }
        public uint UID;
        public ushort TileCode;
        public FormatVersion FormatVersion;
        public byte[] Diff;
        public byte[] Checksum;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // The UID uses the packed encoding here, while the compressed update message writes a
            // fixed uint32, so the two layouts are not interchangeable.
            UID = reader.ReadPackedUInt32();
            TileCode = reader.ReadUInt16();
            FormatVersion = (FormatVersion)reader.ReadByte();
            // Diff and Checksum are each length-prefixed byte arrays, read in the same order
            // Serialize writes them.
            Diff = reader.ReadBytesAndSize();
            Checksum = reader.ReadBytesAndSize();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32(UID);
            writer.Write(TileCode);
            writer.Write((byte)FormatVersion);
            writer.WriteBytesFull(Diff);
            writer.WriteBytesFull(Checksum);
        }
    }
}
