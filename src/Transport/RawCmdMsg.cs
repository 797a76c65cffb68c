/*
 * Addressed command holding an opaque byte payload rather than typed fields: it writes Receiver
 * packed, then the Cmd bytes with their length, then a two-byte CmdServerKey.
 */
namespace Transport
{
    public class RawCmdMsg : MessageBase, ICmd, IAddressedMsg
    {
        /// <summary>
        /// Always true, since every raw command has to name its receiver.
        /// </summary>
        public bool RequireReceiver => true;

        public byte[] Cmd;

        public uint Receiver;
        /// <summary>
        /// Explicit interface member that exposes the public Receiver field.
        /// </summary>
        uint IAddressedMsg.Receiver => this.Receiver;

        public ushort CmdServerKey { get; set; }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            this.Receiver = reader.ReadPackedUInt32();
            // Read with ReadBytesAndSize to pair with the WriteBytesFull call in Serialize.
            this.Cmd = reader.ReadBytesAndSize();
            // The key comes last on the wire, so it is read after the payload.
            this.CmdServerKey = reader.ReadUInt16();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32(this.Receiver);
            writer.WriteBytesFull(this.Cmd);
            writer.Write(this.CmdServerKey);
        }
    }
}
