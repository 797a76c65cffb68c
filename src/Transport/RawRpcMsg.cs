/*
 * Addressed RPC carrying an opaque byte payload: Receiver is written packed, then the Rpc bytes
 * with their length.
 */
namespace Transport;

public class RawRpcMsg : MessageBase, IAddressedMsg
{
    public uint Receiver;

    public byte[] Rpc;

    /// <summary>
    /// Explicit interface member returning the public Receiver field.
    /// </summary>
    uint IAddressedMsg.Receiver => this.Receiver;

    public bool RequireReceiver => true;

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        this.Receiver = reader.ReadPackedUInt32();
        // Read with ReadBytesAndSize to pair with the WriteBytesFull call in Serialize.
        this.Rpc = reader.ReadBytesAndSize();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.WritePackedUInt32(this.Receiver);
        writer.WriteBytesFull(this.Rpc);
    }
}
