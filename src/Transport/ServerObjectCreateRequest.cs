/*
 * Server-side create request. It appends a ushort RequestKey after the shared prefab id, tile code
 * and data, and routes to the handler's server-request method.
 */
using UnityEngine.Networking;

namespace Transport
{
    class ServerObjectCreateRequest : ObjectCreateRequest
    {
        public ushort RequestKey;

        public override CustomMsgType MsgType { get { return CustomMsgType.ServerObjectCreateRequest; } }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // Read after base.Deserialize so it matches Serialize, which writes the key last.
            RequestKey = reader.ReadUInt16();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(RequestKey);
        }

        public override void Visit(IServerObjectCreateHandler handler, ClientId client)
        {
            handler.HandleServerRequest(this, client);
        }
    }
}
