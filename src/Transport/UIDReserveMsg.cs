/*
 * Carries a UIDRange, which writes itself to the stream and is rebuilt by the static
 * UIDRange.Deserialize.
 */
using KeyValueStorage;
using UnityEngine.Networking;

namespace Transport
{
    class UIDReserveMsg : CustomMsgBase
    {
        public KeyValueStorage.UIDRange Range;

        public override CustomMsgType MsgType { get { return CustomMsgType.UIDReserve; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            Range.Serialize(writer);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Range = KeyValueStorage.UIDRange.Deserialize(reader);
        }
    }
}
