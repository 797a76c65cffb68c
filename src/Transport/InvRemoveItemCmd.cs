/*
 * Command message carrying an item and the sender UID; the item writes itself and is rebuilt with
 * format version V14.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class InvRemoveItemCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType => CustomMsgType.InvRemoveItemCmd;

        public Item Item;
        public KeyValueStorage.UID Sender;
        

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            Item.Serialize(writer, false);
            // Sender follows the item, so the reader must consume the whole item before reading
            // this packed uint.
            writer.WritePackedUInt32((uint)Sender);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Item = new Item(reader, KeyValueStorage.FormatVersion.V14);
            Sender = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }
    }
}
