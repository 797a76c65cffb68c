/*
 * Requests a list of objects by UID under an action id. The list is sent as a packed count
 * followed by one packed UID per entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    public class RequestObjectsMsg : CustomMsgBase
    {
        public ushort ActionID;
        public List<KeyValueStorage.UID> ObjectsUIDs;

        public override CustomMsgType MsgType { get { return CustomMsgType.RequestObjectsMsg; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(ActionID);
            // A null list is sent as count 0, so the receiver gets an empty list. For two UIDs,
            // the stream holds ActionID, a packed 2, then the two packed UIDs.
            uint count = (uint)(ObjectsUIDs != null ? ObjectsUIDs.Count : 0);
            writer.WritePackedUInt32(count);
            if (ObjectsUIDs != null)
            {
                foreach(var id in ObjectsUIDs)
                    writer.WritePackedUInt32((uint)id);
            }
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            ActionID = reader.ReadUInt16();
            int objectsCount = (int)reader.ReadPackedUInt32();
            List<KeyValueStorage.UID> objects = new List<KeyValueStorage.UID>();
            for (int i = 0; i < objectsCount; i++)
            {
                objects.Add((KeyValueStorage.UID)reader.ReadPackedUInt32());
            }
            // Deserialize always assigns a new list here, never null.
            ObjectsUIDs = objects;
        }
    }
}
