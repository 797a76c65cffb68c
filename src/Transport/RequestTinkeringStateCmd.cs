/*
 * Command that carries one requestor UID, packed after the CmdMsgBase fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class RequestTinkeringStateCmd : CmdMsgBase
    {
        public KeyValueStorage.UID Requestor;

        public override CustomMsgType MsgType { get { return CustomMsgType.RequestTinkeringStateCmd; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)Requestor);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // Cast back from the packed uint32 that Serialize writes.
            Requestor = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }
    }
}
