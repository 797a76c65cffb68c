/*
 * Replicated data holding a completion flag for each step, keyed by string, and written and read
 * as a dictionary of string keys and boolean values.
 */
using System.Collections.Generic;
using KeyValueStorage;
using Transport;


namespace NetObjects
{
    public class NewTutorialData : NetData
    {
        public Dictionary<string, bool> IndependentStepsProgress;

        public override NetDataType DataType => NetDataType.NewTutorialData;

        /// <summary>
        /// formatVersion is ignored, and the read order must mirror Serialize.
        /// </summary>
        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            IndependentStepsProgress = DeserializeDictionary(reader, r => r.ReadString(), r => r.ReadBoolean());
        }

        public override void Serialize(NetworkWriter writer)
        {
            SerializeDictionary(writer, IndependentStepsProgress, (w, s) => w.Write(s), (w, b) => w.Write(b));
        }
    }
}
