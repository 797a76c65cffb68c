/*
 * Command message carrying the index of a lowered lever as a four-byte int after the base fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class LeverLoweredCmd : CmdMsgBase
    {
        public int LeverIndex;
        public override CustomMsgType MsgType => CustomMsgType.LeverLoweredCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(LeverIndex);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // Any int, negatives included, passes through unchanged.
            LeverIndex = reader.ReadInt32();
        }
    }
}
