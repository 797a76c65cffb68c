/*
 * Command message carrying the sender UID, a command text and whether to show it in the console,
 * written after the base fields as a packed uint, a string and a bool.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class RemoteCommandCmd : CmdMsgBase
    {
        public KeyValueStorage.UID Sender;
        public string CommandText;
        public bool ShowInConsole;

        public override CustomMsgType MsgType => CustomMsgType.RemoteCommandCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)Sender);
            writer.Write(CommandText);
            writer.Write(ShowInConsole);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Sender = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            CommandText = reader.ReadString();
            // The console flag is last on both sides.
            ShowInConsole = reader.ReadBoolean();
        }
    }
}
