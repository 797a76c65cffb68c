/*
 * Command message carrying one MapObjectData, written by its instance Serialize and rebuilt by the
 * static MapObjectData.Deserialize.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class TrackMapObjectCmd : CmdMsgBase
    {
        public MapObjectData MapObjectData;

        public override CustomMsgType MsgType => CustomMsgType.TrackMapObjectCmd;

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
