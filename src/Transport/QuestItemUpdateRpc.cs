/*
 * RPC message whose payload beyond the base fields is one item id string, read back with
 * ReadString.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class QuestItemUpdateRpc : RpcMsgBase
    {
        public string ItemID;
        public bool Received;

        public override CustomMsgType MsgType => CustomMsgType.QuestItemUpdateRpc;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(ItemID);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            ItemID = reader.ReadString();
        }
    }
}
