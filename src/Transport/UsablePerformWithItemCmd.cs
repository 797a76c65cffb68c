/*
 * Perform command that adds an Item after the Sender UID inherited from UsablePerformCmd, so the
 * base fields are always written and read first.
 */
namespace Transport
{
    class UsablePerformWithItemCmd : UsablePerformCmd
    {
        public Item Item;

        public override CustomMsgType MsgType => CustomMsgType.UsablePerformWithItemCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            this.Item.Serialize(writer, false);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            // Rebuilds the item with FormatVersion.LastVersion as the layout it expects to read.
            this.Item = new(reader, KeyValueStorage.FormatVersion.LastVersion);
        }
    }
}
