/*
 * Carries a compressed object change update: a fixed uint32 UID, the tile code, a one-byte format
 * version, then the length-prefixed diff and checksum arrays.
 */
using KeyValueStorage;
using UnityEngine.Networking;

namespace Transport
{
    class ObjectChangedUpdateCompressedMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectChangeUpdateCompressed; } }

        public uint UID;
        public ushort TileCode;

        public FormatVersion FormatVersion;
        public byte[] Diff;
        public byte[] Checksum;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // The UID is read as a fixed four bytes. This matches this class's Serialize but not
            // the packed UID of the compressed request message.
            UID = reader.ReadUInt32();
            TileCode = reader.ReadUInt16();
            FormatVersion = (FormatVersion)reader.ReadByte();
            Diff = reader.ReadBytesAndSize();
            Checksum = reader.ReadBytesAndSize();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(UID);
            writer.Write(TileCode);
            writer.Write((byte)FormatVersion);
            // Diff is written before Checksum, the order in which Deserialize reads them back.
            writer.WriteBytesFull(Diff);
            writer.WriteBytesFull(Checksum);
        }
    }
}
