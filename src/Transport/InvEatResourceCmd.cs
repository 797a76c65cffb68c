/*
 * Command message reporting a resource type, an extracted amount and the source UID, written after
 * the base fields as a byte, a ushort and a packed uint.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class InvEatResourceCmd : CmdMsgBase
    {
        public ResourceType ResourceType;
        public ushort Extracted;
        public KeyValueStorage.UID Source;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write((byte)ResourceType);
            // Extracted is a ushort, so amounts range from 0 to 65535.
            writer.Write(Extracted);
            writer.WritePackedUInt32((uint)Source);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            ResourceType = (ResourceType)reader.ReadByte();
            Extracted = reader.ReadUInt16();
            Source = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }

        public override CustomMsgType MsgType => CustomMsgType.InvEatResourceCmd;
    }
}
