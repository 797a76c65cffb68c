/*
 * Command message answering a pickup: the item model's UID and visibility, plus an item that may
 * be absent, marked by a flag.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class PickupItemResponseCmd : CmdMsgBase
    {
        public KeyValueStorage.UID ItemModelUID;
        public bool ItemModelVisible;
        public Item Item;

        public override CustomMsgType MsgType => CustomMsgType.PickupItemResponseCmd;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            ItemModelVisible = reader.ReadBoolean();
            ItemModelUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            // A null Item is sent as true with no item bytes after it, so an item is read only
            // when this flag is false.
            if (!reader.ReadBoolean())
                Item = new Item(reader, KeyValueStorage.FormatVersion.V14);
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // Visibility precedes the UID on the wire, and Deserialize reads it first too.
            writer.Write(ItemModelVisible);
            writer.WritePackedUInt32((uint)ItemModelUID);
            writer.Write(this.Item == null);
            Item?.Serialize(writer, false);
        }
    }
}
