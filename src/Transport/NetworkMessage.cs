using UnityEngine;

namespace Transport
{
    /// <summary>
    /// This is the argument passed to native message handler delegates.
    /// <para>This is how data is passed from native code to scripts. The reader can be used to read the data in the network message.</para>
    /// </summary>
    public class NetworkMessage
    {
        public const int MaxMessageSize = 65535;
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public int channelId;

        /// <summary>
        /// Writes each byte as a decimal number followed by a space, for example "[1 2 ]".
        /// </summary>
        public static string Dump(byte[] payload, int sz)
        {
            string outStr = "[";
            for (int i = 0; i < sz; i++)
            {
                outStr += (payload[i] + " ");
            }
            outStr += "]";
            return outStr;
        }

        /// <summary>
        /// Reads from the reader's current position, so messages must be read in the order they
        /// were written.
        /// </summary>
        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }

        /// <summary>
        /// Fills an existing message instead of allocating a new one.
        /// </summary>
        public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase
        {
            msg.Deserialize(reader);
        }
    }

    public class Channels
    {
        //The Unity network framework uses 0 as reliable an 1 as unreliable for 2 built in channels
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }
}
