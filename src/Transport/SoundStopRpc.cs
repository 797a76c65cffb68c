/*
 * RPC counterpart of SoundStopCmd, carrying the OnlyStopLoop boolean after the Receiver id written
 * by RpcMsgBase.
 */
namespace Transport
{
    class SoundStopRpc : RpcMsgBase
    {
        public bool OnlyStopLoop;

        public override CustomMsgType MsgType => CustomMsgType.SoundStopRpc;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(OnlyStopLoop);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            OnlyStopLoop = reader.ReadBoolean();
        }
    }
}
