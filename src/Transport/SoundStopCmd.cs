/*
 * Command telling receivers to stop sound, with an OnlyStopLoop flag written as one boolean after
 * the base command fields.
 */
namespace Transport
{
    class SoundStopCmd : CmdMsgBase
    {
        public bool OnlyStopLoop;

        public override CustomMsgType MsgType => CustomMsgType.SoundStopCmd;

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
