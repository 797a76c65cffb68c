/*
 * Command message naming a window type and its owner's UID, written after the base fields as a
 * four-byte int and a packed uint.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class OpenWindowCmd : CmdMsgBase
    {
        public BrandNewUI.WindowType WindowType;
        public KeyValueStorage.UID WindowOwner;
        public override CustomMsgType MsgType => CustomMsgType.OpenWindowCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // The window type goes out as a full int, so every enum value keeps its range.
            writer.Write((int)WindowType);
            writer.WritePackedUInt32((uint)WindowOwner);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            WindowType = (BrandNewUI.WindowType)reader.ReadInt32();
            WindowOwner = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }
    }
}
