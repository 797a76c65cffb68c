/*
 * Defines a command and an RPC that each carry one Item after the base header. Both write it with
 * Item.Serialize and rebuild it with the Item constructor that reads format v0_12_10. The two
 * classes differ only in their base class and message type.
 */
using KeyValueStorage;
using Transport;

namespace NewNetMsg
{
    public class ItemRoastedCmd : CmdMsgBase
    {
        public Item Item;

        public override CustomMsgType MsgType { get { return CustomMsgType.ItemRoastedCmd; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            Item.Serialize(writer);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            // A new Item is built from the stream rather than filled in, so any Item assigned
            // before Deserialize is replaced.
            Item = new Item(reader, FormatVersion.v0_12_10);
        }
    }

    public class ItemRoastedRpc : RpcMsgBase
    {
        public Item Item;

        public override CustomMsgType MsgType { get { return CustomMsgType.ItemRoastedRpc; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            Item.Serialize(writer);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            Item = new Item(reader, FormatVersion.v0_12_10);
        }
    }
}
