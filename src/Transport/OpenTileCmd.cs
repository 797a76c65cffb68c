/*
 * Command message carrying the opener's UID and an array of tile indexes; the UID is packed, and
 * the indexes go through NetData's list helpers, with each Index writing and reading itself.
 */
using System;
using System.Linq;
using UnityEngine.Networking;

namespace Transport
{
    public class OpenTileCmd : CmdMsgBase
    {
        public KeyValueStorage.UID OpenerUID;
        public Index[] Indexes;

        public override CustomMsgType MsgType => CustomMsgType.OpenTileCmdMsg;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)OpenerUID);
            // Indexes must be non-null here, since ToList throws on a null array.
            NetObjects.NetData.SerializeList(writer, Indexes.ToList(), (w, v) => v.Serialize(w));
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            OpenerUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            Indexes = NetObjects.NetData.DeserializeList(reader, r => Index.Deserialize(r)).ToArray();

        }
    }
}
