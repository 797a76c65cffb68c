namespace Transport
{
    /// <summary>
    /// A command for the object whose UID is Receiver, run by the client that holds authority
    /// over it. The server routes it there and stamps CmdServerKey so that the client's
    /// CmdResponse can be matched to it. Subclasses must call base first, so that Receiver (a
    /// fixed four-byte uint) and the key come before their own fields.
    /// </summary>
    public abstract class CmdMsgBase : CustomMsgBase, ICmd
    {
        public uint Receiver;

        public ushort CmdServerKey { get; set; }

        uint IAddressedMsg.Receiver => this.Receiver;

        public virtual bool RequireReceiver => true;

        /// <summary>
        /// Whether the receiver's new state is uploaded at once after the command succeeds.
        /// </summary>
        public virtual bool ForceLaunder => true;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Receiver = reader.ReadUInt32();
            CmdServerKey = reader.ReadUInt16();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Receiver);
            writer.Write(CmdServerKey);
        }
    }
}
