/*
 * Shared base for object create requests. It serializes prefab id, tile code and data; subclasses
 * append their own fields after these and choose a handler method through Visit.
 */
using UnityEngine.Networking;

namespace Transport
{
    abstract class ObjectCreateRequest : CustomMsgBase
    {
        public string PrefabId;
        public byte[] Data;
        public ushort TileCode;

        /// <summary>
        /// Double dispatch: each subclass calls the handler method for its own kind of request.
        /// </summary>
        public abstract void Visit(IServerObjectCreateHandler handler, ClientId client);

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            PrefabId = reader.ReadString();
            TileCode = reader.ReadUInt16();
            Data = reader.ReadBytesAndSize();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(PrefabId);
            writer.Write(TileCode);
            writer.WriteBytesFull(Data);            
        }
    }
}
