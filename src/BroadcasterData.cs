/*
 * Holds the Broadcaster's synced routing table, which maps a message type to the UIDs that receive
 * it. Serialize writes each key as a 16-bit value and each list as a nullable list of packed
 * 32-bit UIDs. Deserialize reads the same shape in the same order.
 */
using KeyValueStorage;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;

public class BroadcasterData : NetData
{
    public override NetDataType DataType { get { return NetDataType.Broadcaster; } }

    /// <summary>
    /// <code>Dictionary(CustomMsgType, list(UID))</code>
    /// should broadcast received msg of <code>CustomMsgType</code> to each uuid in <code>list</code>
    /// </summary>
    public Dictionary<short, List<UID>> CommandHandlers = new Dictionary<short, List<UID>>();

    public override void Serialize(NetworkWriter writer)
    {
        // The list serializer and deserializer must stay symmetric: both use the nullable wrapper
        // and packed uint32 entries.
        SerializeDictionary(writer, CommandHandlers, (w, s) => { w.Write(s); }, MakeNullableSerializer<List<UID>>((w, l) => { SerializeList(w, l, (w2, i) => w2.WritePackedUInt32((uint)i)); }));
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        CommandHandlers = DeserializeDictionary(reader, r => r.ReadInt16(), MakeNullableDeserializer(r => DeserializeList(r, r2 => (UID)r2.ReadPackedUInt32()).ToList()));
    }
}
