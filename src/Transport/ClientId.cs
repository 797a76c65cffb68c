using System;
using System.Runtime.CompilerServices;

namespace Transport
{
    /// <summary>
    /// See the comment on <see cref="ClientInfo"/> to see why this is a struct.
    /// Also, It's more safe to make that a struct since we don't need it to be too fast anyway
    /// </summary>
    [Serializable]
    public struct ClientId : IEquatable<ClientId>
    {
        /// <summary>
        /// Invalid (0) and HostID (1) are reserved values, leaving 2..255 for other clients. Both
        /// are mutable static fields, so reassigning them changes IsValid for everyone.
        /// </summary>
        public static ClientId Invalid = new ClientId(0);
        public static ClientId HostID = new ClientId(1);
        public byte Value;

        public bool IsValid() { return this != Invalid; }

        public ClientId(byte value) { Value = value; }
        /// <summary>
        /// Truncates to the low byte: 256 becomes 0 (Invalid), 257 becomes 1 (HostID).
        /// </summary>
        public ClientId(ushort value) { Value = (byte)value; }

        public override string ToString() { return Value.ToString(); }

        public override int GetHashCode() { return Value.GetHashCode(); }

        public override bool Equals(object obj) { return obj is ClientId && Equals((ClientId)obj); }

        public bool Equals(ClientId other) { return Value == other.Value; }

        public static bool operator ==(ClientId a, ClientId b) { return a.Value == b.Value; }

        public static bool operator !=(ClientId a, ClientId b) { return a.Value != b.Value; }

    }
}
