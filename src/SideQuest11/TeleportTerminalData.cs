/*
 * Terminal data plus the teleport start timestamp. -1 is the idle value, set on construction and
 * by TeleportTerminal when it closes. The float follows the base fields, and Deserialize reads it
 * in the same position.
 */
using Transport;

namespace SideQuest11
{
    public class TeleportTerminalData : TerminalData
    {
        public override NetObjects.NetDataType DataType => NetObjects.NetDataType.S11TeleportTerminalData;

        public float TeleportTimeout = -1;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(TeleportTimeout);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            TeleportTimeout = reader.ReadSingle();
        }
    }
}
