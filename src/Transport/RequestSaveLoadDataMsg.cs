/*
 * Carries a days-survived count as int32 and a progress float, written and read in that order
 * after the base message data.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class RequestSaveLoadDataMsg : CustomMsgBase
    {
        public int DaysSurvived;
        public float Progress;

        public override CustomMsgType MsgType { get { return CustomMsgType.RequestSaveLoadData; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(DaysSurvived);
            writer.Write(Progress);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            DaysSurvived = reader.ReadInt32();
            Progress = reader.ReadSingle();
        }
    }
}
