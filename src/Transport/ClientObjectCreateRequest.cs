/*
 * Carries a client's request to create an object. It adds a chosen UID to the shared
 * create-request fields, and on the receiving side it routes itself to the handler's
 * client-request method.
 */
using System;
using UnityEngine.Networking;

namespace Transport
{
    class ClientObjectCreateRequest : ObjectCreateRequest
    {
        public ClientObjectCreateRequest() { }

        /// <summary>
        /// Rejects an invalid UID up front with ArgumentException. The parameterless constructor
        /// leaves UID at its default until Deserialize fills it.
        /// </summary>
        public ClientObjectCreateRequest(KeyValueStorage.UID uid)
        {
            if (!uid.IsValid)
                throw new ArgumentException("uid");
            UID = uid;
        }

        public override CustomMsgType MsgType { get { return CustomMsgType.ClientObjectCreateRequest; } }

        public KeyValueStorage.UID UID { get; private set; }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // UID is read after the base fields, matching Serialize, which writes the packed UID
            // last.
            UID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)UID);
        }

        public override void Visit(IServerObjectCreateHandler handler, ClientId client)
        {
            handler.HandleClientRequest(this, client);
        }

    }
}
