/*
 * Command message carrying one target player environment, sent as a byte after the base fields and
 * read back in that order.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ChangePlayerEnviromentCmd : CmdMsgBase
    {
        public PlayerEnv TargetEnviroment;
        public override CustomMsgType MsgType => CustomMsgType.ChangePlayerEnviromentCmd;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            TargetEnviroment = (PlayerEnv)reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // Enum values above 255 lose their high bits here; 256 would arrive as 0.
            writer.Write((byte)TargetEnviroment);
        }
    }
}
