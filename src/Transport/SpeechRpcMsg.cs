/*
 * RPC message carrying a speech id and a once flag, written after the base fields as a string then
 * a bool and read back in that order.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class SpeechRpcMsg : RpcMsgBase
    {
        public string SpeechId;
        public bool Once;
        public override CustomMsgType MsgType => CustomMsgType.SpeechRpcMsg;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(SpeechId);
            writer.Write(Once);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            SpeechId = reader.ReadString();
            Once = reader.ReadBoolean();
        }
    }
}
