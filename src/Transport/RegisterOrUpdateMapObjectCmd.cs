/*
 * Command message carrying one MapObjectData, written by the data's own Serialize and rebuilt by
 * its static Deserialize; ForceLaunder is turned off for it.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class RegisterOrUpdateMapObjectCmd : CmdMsgBase
    {
        public MapObjectData MapObjectData;

        public override CustomMsgType MsgType => CustomMsgType.RegisterOrUpdateMapObjectCmdMsg;

        public override bool ForceLaunder => false;

        public override void Serialize(NetworkWriter w)
        {
            base.Serialize(w);
            // MapObjectData must be set before sending.
            this.MapObjectData.Serialize(w);
        }

        public override void Deserialize(NetworkReader r)
        {
            base.Deserialize(r);
            this.MapObjectData = global::MapObjectData.Deserialize(r);
        }
    }
}
