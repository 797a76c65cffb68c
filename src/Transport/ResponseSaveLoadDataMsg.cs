/*
 * Wraps a KVSSaveLoadData, which writes itself to the stream and is rebuilt by its reader
 * constructor on the receiving side.
 */
using KeyValueStorage;
using UnityEngine.Networking;

namespace Transport
{
    class ResponseSaveLoadDataMsg : CustomMsgBase
    {
        public KVSSaveLoadData SaveLoadData;

        public override CustomMsgType MsgType { get { return CustomMsgType.ResponseSaveLoadData; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            SaveLoadData.Serialize(writer);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            SaveLoadData = new KVSSaveLoadData(reader);
        }
    }
}
