/*
 * Carries an uncompressed object change update with the same wire layout as the change request:
 * UID, tile code, format version, then data.
 */
using KeyValueStorage;
using UnityEngine.Networking;

namespace Transport
{
    class ObjectChangeUpdateMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectChangeUpdate; }  }
        public uint UID;
        public ushort TileCode;
        public byte[] Data;
        public FormatVersion FormatVersion;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            UID = reader.ReadUInt32();
            TileCode = reader.ReadUInt16();
            // FormatVersion is declared after Data but travels before it. Both methods keep that
            // order, so any new field must be added to both at the same position.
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
