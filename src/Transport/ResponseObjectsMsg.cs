/*
 * Carries an action id and a list of object records, each with UID, tile code, data and prefab id.
 * The list goes out as a packed count followed by every record in turn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    public class ResponseObjectsMsg : CustomMsgBase
    {
        public ushort ActionID;
        public List<ResponseObject> Objects;
        /// <summary>
        /// Plain record for one object. Unlike the UIDs in RequestObjectsMsg, its UID is a raw uint
        /// sent as a fixed four bytes.
        /// </summary>
        public class ResponseObject
        {
            public uint UID;
            public ushort TileCode;
            public byte[] Data;
            public string PrefabId;  
        }

        public override CustomMsgType MsgType { get { return CustomMsgType.ResponseObjectsMsg; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(ActionID);
            // A null list is written as count 0 and comes back as an empty list.
            uint count = (uint)(Objects != null ? Objects.Count : 0);
            writer.WritePackedUInt32(count);
            if (Objects != null)
            {
                foreach (var item in Objects)
                {
                    writer.Write(item.UID);
                    writer.Write(item.TileCode);
                    writer.WriteBytesFull(item.Data);
                    writer.Write(item.PrefabId);
                }
            }
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            ActionID = reader.ReadUInt16();
            int objectsCount = (int)reader.ReadPackedUInt32();
            List<ResponseObject> objects = new List<ResponseObject>();
            for(int i = 0; i < objectsCount; i ++)
            {
                // Object initializer assignments run in the order written, so the four reads
                // consume UID, tile code, data and prefab id exactly as Serialize wrote them.
                // Reordering these lines breaks decoding.
                objects.Add(new ResponseObject()
                {
                    UID = reader.ReadUInt32(),
                    TileCode = reader.ReadUInt16(),
                    Data = reader.ReadBytesAndSize(),
                    PrefabId = reader.ReadString()
                });
            }
            Objects = objects;
        }
    }
}
