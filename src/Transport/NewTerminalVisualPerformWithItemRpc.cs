namespace Transport;

/// <summary>
/// Visual RPC that appends one Item after the Receiver, Sender and StateID written by its bases.
/// </summary>
public class NewTerminalVisualPerformWithItemRpc : NewTerminalVisualRpcAbstract
{
    public Item Item;

    public override CustomMsgType MsgType => CustomMsgType.NewTerminalVisualPerformWithItemRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // The item serializes itself straight into the same writer, after the base fields.
        this.Item.Serialize(writer, false);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        // Rebuilds the item with FormatVersion.LastVersion as the expected layout.
        this.Item = new(reader, KeyValueStorage.FormatVersion.LastVersion);
    }
}
