/*
 * Wraps a single 32-bit integer, written after the base message data and read back from the same
 * position.
 */
using UnityEngine.Networking;

namespace Transport
{
    class IntMessage : MessageBase
    {
        public int IntValue;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            IntValue = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(IntValue);
        }
    }    
}
