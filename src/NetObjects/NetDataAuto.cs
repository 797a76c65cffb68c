/*
 * Lets a subclass describe its serialized state as an ordered list of typed field wrappers, each
 * holding a getter, a setter and a name. The sealed Serialize walks the list from GetWrappers and
 * has each wrapper write its getter's value. Deserialize walks the same list and passes each value
 * it reads to that wrapper's setter, so both directions need GetWrappers to return the same
 * wrappers in the same order. Primitive wrappers handle one value each, while the list and
 * dictionary wrappers use NetData's collection helpers.
 */
using System;
using System.Collections.Generic;
using KeyValueStorage;

namespace NetObjects
{
    public abstract class NetDataAuto : NetData
    {
        /// <summary>
        /// Represents one serialized field: Serialize reads the current value and writes it,
        /// Deserialize reads a value and stores it, Log renders it, and Name labels the position
        /// mark.
        /// </summary>
        protected interface IWrapper
        {
            void Serialize(Transport.NetworkWriter writer);
            void Deserialize(Transport.NetworkReader reader);
            string Log();

            string Name { get; }
        }

        /// <summary>
        /// Called once per Serialize and once per Deserialize. Adding, removing or reordering
        /// entries changes the byte layout, so data written with the old list would be misread.
        /// </summary>
        abstract protected List<IWrapper> GetWrappers();

        public sealed override void Serialize(Transport.NetworkWriter writer)
        {
            WritePositionMark(writer);
            // One mark is written before the first field and one after each field, so every field
            // boundary gets a mark and the reading side can check the same points.
            foreach (IWrapper w in GetWrappers())
            {
                w.Serialize(writer);
                WritePositionMark(writer);
            }
        }

        /// <summary>
        /// formatVersion is not passed to the wrappers, so the field layout read here is the same
        /// for every format version.
        /// </summary>
        public sealed override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            ReadPositionMark(reader, Name + ":BEGIN");
            foreach (IWrapper w in GetWrappers())
            {
                w.Deserialize(reader);
                // The label is the component name, a colon and the field name, in line with the
                // ":BEGIN" label used before the first field.
                ReadPositionMark(reader, Name + ":" + w.Name);
            }
        }

        /// <summary>
        /// Base for all field wrappers: the getter supplies the value to write, and the setter
        /// receives the value read. Both are required, while name is used only for labels and Log.
        /// </summary>
        protected abstract class Wrapper<T> : IWrapper
        {
            protected readonly Action<T> m_Setter;
            protected readonly Func<T> m_Getter;
            protected readonly string m_Name;

            abstract public void Serialize(Transport.NetworkWriter writer);
            abstract public void Deserialize(Transport.NetworkReader reader);
            public string Name { get { return m_Name; } }

            public Wrapper(Action<T> setter, Func<T> getter, string name)
            {
                if (setter == null)
                    throw new ArgumentNullException("setter");
                if (getter == null)
                    throw new ArgumentNullException("getter");

                m_Setter = setter;
                m_Getter = getter;
                m_Name = name;
            }

            /// <summary>
            /// Reads the value through the getter at call time and formats it as the name, a colon
            /// and the value's ToString.
            /// </summary>
            public virtual string Log()
            {
                return m_Name + ": " + m_Getter().ToString();
            }
        }

        protected sealed class FloatWrapper : Wrapper<float>
        {
            public FloatWrapper(Action<float> setter, Func<float> getter, string name) : base(setter, getter, name) { }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                // Each primitive wrapper pairs a reader method with the writer's Write overload
                // for the same type, so the bytes read here match what Serialize writes.
                float data = reader.ReadSingle();
                m_Setter(data);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                float data = m_Getter();
                writer.Write(data);
            }
        }

        protected sealed class ShortWrapper : Wrapper<Int16>
        {
            public ShortWrapper(Action<Int16> setter, Func<Int16> getter, string name) : base(setter, getter, name) { }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                // Reads a signed 16-bit value, matching the Int16 overload of Write used in
                // Serialize.
                Int16 data = reader.ReadInt16();
                m_Setter(data);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                Int16 data = m_Getter();
                writer.Write(data);
            }
        }

        protected sealed class UshortWrapper : Wrapper<UInt16>
        {
            public UshortWrapper(Action<UInt16> setter, Func<UInt16> getter, string name) : base(setter, getter, name) { }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                UInt16 data = reader.ReadUInt16();
                m_Setter(data);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                UInt16 data = m_Getter();
                writer.Write(data);
            }
        }

        protected sealed class ByteWrapper : Wrapper<byte>
        {
            public ByteWrapper(Action<byte> setter, Func<byte> getter, string name) : base(setter, getter, name) { }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                // Reads a single byte, matching the byte overload of Write used in Serialize.
                byte data = reader.ReadByte();
                m_Setter(data);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                byte data = m_Getter();
                writer.Write(data);
            }
        }

        protected sealed class BoolWrapper : Wrapper<bool>
        {
            public BoolWrapper(Action<bool> setter, Func<bool> getter, string name) : base(setter, getter, name) { }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                bool data = reader.ReadBoolean();
                m_Setter(data);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                bool data = m_Getter();
                writer.Write(data);
            }
        }

        protected sealed class IntWrapper : Wrapper<int>
        {
            public IntWrapper(Action<int> setter, Func<int> getter, string name) : base(setter, getter, name) { }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                int data = reader.ReadInt32();
                m_Setter(data);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                int data = m_Getter();
                writer.Write(data);
            }
        }

        /// <summary>
        /// Stores the UID as its uint value in packed form, converting with casts in both
        /// directions.
        /// </summary>
        protected sealed class UidWrapper : Wrapper<KeyValueStorage.UID>
        {
            public UidWrapper(Action<KeyValueStorage.UID> setter, Func<KeyValueStorage.UID> getter, string name) : base(setter, getter, name) { }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                UInt32 data = reader.ReadPackedUInt32();
                m_Setter((UID)data);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                UID data = m_Getter();
                writer.WritePackedUInt32((UInt32)data);
            }
        }

        /// <summary>
        /// All four delegates are required. Serialize passes the getter's dictionary to
        /// SerializeDictionary, so the getter must not return null; Deserialize always gives the
        /// setter a new Dictionary.
        /// </summary>
        protected sealed class DictionaryWrapper<TKey, TValue> : Wrapper<Dictionary<TKey, TValue>>
        {
            private readonly Deserializer<TKey> m_KeyDeserializer;
            private readonly Deserializer<TValue> m_ValueDeserializer;
            private readonly Serializer<TKey> m_KeySerializer;
            private readonly Serializer<TValue> m_ValueSerializer;

            public DictionaryWrapper(Action<Dictionary<TKey, TValue>> setter, Func<Dictionary<TKey, TValue>> getter, string name,
                Deserializer<TKey> keyDeserializer, Deserializer<TValue> valueDeserializer,
                Serializer<TKey> keySerializer, Serializer<TValue> valueSerializer) : base(setter, getter, name)
            {
                if (keyDeserializer == null)
                    throw new ArgumentNullException("keyDeserializer");
                m_KeyDeserializer = keyDeserializer;
                if (valueDeserializer == null)
                    throw new ArgumentNullException("valueDeserializer");
                m_ValueDeserializer = valueDeserializer;
                if (keySerializer == null)
                    throw new ArgumentNullException("keySerializer");
                m_KeySerializer = keySerializer;
                if (valueSerializer == null)
                    throw new ArgumentNullException("valueSerializer");
                m_ValueSerializer = valueSerializer;
            }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                var dic = DeserializeDictionary(reader, m_KeyDeserializer, m_ValueDeserializer);
                m_Setter(dic);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                var dic = m_Getter();
                SerializeDictionary(writer, dic, m_KeySerializer, m_ValueSerializer);
            }
        }

        /// <summary>
        /// A null list from the getter is written as a count of 0, so after a round trip the setter
        /// receives an empty list. Deserialize always passes a newly built list.
        /// </summary>
        protected sealed class ListWrapper<T> : Wrapper<List<T>>
        {
            private readonly Deserializer<T> m_Deserializer;
            private readonly Serializer<T> m_Serializer;

            public ListWrapper(Action<List<T>> setter, Func<List<T>> getter, string name, Deserializer<T> valueDeserializer, Serializer<T> valueSerializer) : base(setter, getter, name)
            {
                if (valueDeserializer == null)
                    throw new ArgumentNullException("deserializer");

                if (valueSerializer == null)
                    throw new ArgumentNullException("serializer");

                m_Deserializer = valueDeserializer;
                m_Serializer = valueSerializer;
            }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                List<T> list = DeserializeList(reader, m_Deserializer);
                m_Setter(list);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                var list = m_Getter();
                SerializeList(writer, list, m_Serializer);
            }
        }

        /// <summary>
        /// Relies on the reader's ReadVector3 and the writer's Vector3 Write agreeing on the same
        /// byte layout.
        /// </summary>
        protected sealed class Vector3Wrapper : Wrapper<UnityEngine.Vector3>
        {
            public Vector3Wrapper(Action<UnityEngine.Vector3> setter, Func<UnityEngine.Vector3> getter, string name) : base(setter, getter, name) { }

            public override void Deserialize(Transport.NetworkReader reader)
            {
                UnityEngine.Vector3 data = reader.ReadVector3();
                m_Setter(data);
            }

            public override void Serialize(Transport.NetworkWriter writer)
            {
                UnityEngine.Vector3 data = m_Getter();
                writer.Write(data);
            }
        }
    }
}
