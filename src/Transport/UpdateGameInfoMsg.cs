/*
 * Carries a KVSGameInfo, which serializes itself and is rebuilt from the reader by its
 * constructor.
 */
using KeyValueStorage;
using UnityEngine.Networking;


namespace Transport
{
    public class UpdateGameInfoMsg : CustomMsgBase
    {
        public KVSGameInfo GameInfo;

        public override CustomMsgType MsgType { get { return CustomMsgType.UpdateGameInfo; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            GameInfo.Serialize(writer);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            GameInfo = new KVSGameInfo(reader);
        }
    }
}
