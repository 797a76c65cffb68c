/*
 * Command message carrying an item to pick up and the sender UID; the item writes itself and is
 * rebuilt with format version V14, and the packed sender follows it.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class PickupItemRequestCmd : CmdMsgBase
    {
        public Item Item;
        public KeyValueStorage.UID Sender;

        public override CustomMsgType MsgType => CustomMsgType.PickupItemRequestCmd;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Item = new Item(reader, KeyValueStorage.FormatVersion.V14);
            Sender = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // Item must be set before sending, as Serialize calls it directly.
            Item.Serialize(writer, false);
            writer.WritePackedUInt32((uint)Sender);
        }
    }
}
