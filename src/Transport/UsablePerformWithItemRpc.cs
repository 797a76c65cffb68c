/*
 * Extends the usable RPC with an Item, written after the Sender UID.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class UsablePerformWithItemRpc : UsablePerformRpc
    {
        public Item Item;

        public override CustomMsgType MsgType { get { return CustomMsgType.UsablePerformWithItemRpc; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            Item.Serialize(writer, false);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // The reader always decodes the item with FormatVersion.HometestVersion rather than
            // with a version taken from the stream.
            Item = new Item(reader, KeyValueStorage.FormatVersion.HometestVersion);
        }
    }
}
