/*
 * RPC message carrying one place id string, written after the base fields and read back in the
 * same order.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class GardenChangedRpc : RpcMsgBase
    {
        public string PlaceId;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(PlaceId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            PlaceId = reader.ReadString();
        }

        public override CustomMsgType MsgType => CustomMsgType.GardenChangedRpcMsg;
    }
}
