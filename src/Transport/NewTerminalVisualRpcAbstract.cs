/*
 * Shared base for the terminal visual RPCs: after the RpcMsgBase Receiver it writes Sender as a
 * packed UID and then StateID, so subclasses append their fields after these.
 */
namespace Transport;

public abstract class NewTerminalVisualRpcAbstract : RpcMsgBase
{
    public KeyValueStorage.UID Sender;

    public string StateID;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.WritePackedUInt32((uint)Sender);
        writer.Write(StateID);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        Sender = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        StateID = reader.ReadString();
    }
}
