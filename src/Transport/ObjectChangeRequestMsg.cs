/*
 * Carries an uncompressed change request: the object UID as a fixed uint32, the tile code as
 * uint16, the format version as one byte, then the length-prefixed data.
 */
using KeyValueStorage;
using UnityEngine.Networking;

namespace Transport
{
    class ObjectChangeRequestMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectChangeRequest; } }

        public uint UID;
        public ushort TileCode;
        public FormatVersion FormatVersion;
        public byte[] Data;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            UID = reader.ReadUInt32();
            TileCode = reader.ReadUInt16();
            // The format version is narrowed to a byte on write, and here that byte is cast
            // straight back to the enum.
            FormatVersion = (FormatVersion)reader.ReadByte();
            Data = reader.ReadBytesAndSize();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(UID);
            writer.Write(TileCode);
            writer.Write((byte)FormatVersion);
            writer.WriteBytesFull(Data);
        }
    }
}
