/*
 * Turns a list of NetData components into one byte array and back. SerializeObject cleans and
 * sorts the list, then writes a header of packed type ids. Each component's payload follows behind
 * a two-byte length that is filled in after the payload is written. DeserializeObject reads the
 * header, matches each id to a caller-supplied component, and uses the lengths to skip blocks that
 * are unknown or misread. The static helpers encode lists, sets, stacks, dictionaries and nullable
 * items through item delegates given by the caller, and the prefab methods build the component
 * lists for several object kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace NetObjects
{
    public abstract class NetData
    {
        public delegate void Serializer<T>(Transport.NetworkWriter writer, T item);
        public delegate T Deserializer<T>(Transport.NetworkReader reader);

        protected string Name { get { return DataType.Name; } }
        /// <summary>
        /// This is the sort key and the duplicate key. Two components whose DataType has the same
        /// Type value cannot both be serialized in one object.
        /// </summary>
        public uint SerializeOrder { get { return DataType.Type; } }

        public abstract NetDataType DataType { get; }

        public abstract void Serialize(Transport.NetworkWriter writer);
        public abstract void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion);

        public override string ToString()
        {
            return DataType.ToString();
        }

        /// <summary>
        /// The header is a packed count followed by one packed id per component, in list order. A
        /// null list writes only a count of 0, which SerializeEmptyObject relies on.
        /// </summary>
        public static void SerializeTypeHeader(Transport.NetworkWriter writer, List<NetData> datas)
        {
            NetData.SerializeList(writer, datas, (Transport.NetworkWriter w, NetData i) => { w.WritePackedUInt32((uint)i.DataType); });
        }
        public static List<NetDataType> DeserializeTypesHeader(Transport.NetworkReader reader)
        {
            return NetData.DeserializeList(reader, (Transport.NetworkReader r) => { return (NetDataType)r.ReadPackedUInt32(); });
        }

        /// <summary>
        /// HasOrderDuplicates reuses this set instead of allocating a new one. It is cleared at the
        /// start of each call, so its contents only matter during that call.
        /// </summary>
        static HashSet<uint> m_CachedOrderedDuplicates = new HashSet<uint>();

        /// <summary>
        /// Returns true at the first repeated SerializeOrder. It is a cheap check, so the
        /// message-building RemoveOrderDuplicates runs only when duplicates exist.
        /// </summary>
        static bool HasOrderDuplicates(List<NetData> datas)
        {
            m_CachedOrderedDuplicates.Clear();
            foreach (NetData d in datas)
            {
                if (!m_CachedOrderedDuplicates.Add(d.SerializeOrder))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the first component for each SerializeOrder and removes later ones from datas in
        /// place, returning one "Duplicate type" line per removed item. It walks a copy because it
        /// removes from the list it is checking.
        /// </summary>
        static string RemoveOrderDuplicates(List<NetData> datas)
        {
            StringBuilder sb = new StringBuilder();
            HashSet<uint> hashSet = new HashSet<uint>();
            foreach (NetData d in datas.ToList())
            {
                if (!hashSet.Add(d.SerializeOrder))
                {
                    datas.Remove(d);
                    sb.AppendLine("Duplicate type: " + d.DataType.Name);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Changes the caller's list in place: it drops None entries, drops order duplicates with
        /// an error log, then sorts ascending by SerializeOrder. As a result, block order in the
        /// output never depends on how the list was built.
        /// </summary>
        static void FixNetDataList(List<NetData> datas)
        {
            for (int i = 0; i < datas.Count; i++)
            {
                if (datas[i].DataType == NetDataType.None)
                {
                    datas.RemoveAt(i);
                    // Steps back so the element that shifted into slot i is checked too. Without
                    // this, the second of two adjacent None entries would be kept.
                    i--;
                }
            }

            if (HasOrderDuplicates(datas))
                Debug.LogError(RemoveOrderDuplicates(datas));

            // No duplicate orders remain at this point, so List.Sort, which is unstable, still
            // yields a single well-defined order.
            datas.Sort((x, y) => { return x.SerializeOrder.CompareTo(y.SerializeOrder); });
        }

        /// <summary>
        /// SerializeEmptyObject and SerializeObject share this writer, and each resets it with
        /// SeekZero before writing. The recursive retry in SerializeObject resets it again, and
        /// calls must not overlap.
        /// </summary>
        static Transport.NetworkWriter m_CachedWriter = new Transport.NetworkWriter();

        /// <summary>
        /// Produces only a header with a count of zero, which stands for an object with no
        /// components.
        /// </summary>
        public static byte[] SerializeEmptyObject()
        {
            m_CachedWriter.SeekZero();
            SerializeTypeHeader(m_CachedWriter, null);
            return m_CachedWriter.ToArray();
        }

        /// <summary>
        /// The output is the header, then for each component a 16-bit length followed by its
        /// payload. A component whose Serialize throws is logged and collected, and the whole
        /// object is rebuilt from scratch without it. Each retry removes at least one component, so
        /// the recursion ends, at worst with a header alone.
        /// </summary>
        public static byte[] SerializeObject(List<NetData> datas)
        {
            FixNetDataList(datas);

            m_CachedWriter.SeekZero();
            SerializeTypeHeader(m_CachedWriter, datas);

            List<NetData> brokenDatas = new List<NetData>();

            for (int i = 0; i < datas.Count; i++)
            {
                NetData d = datas[i];
                // This placeholder for the length is written before the payload because the size
                // is only known once the payload is written.
                m_CachedWriter.Write((UInt16)0);
                uint position = m_CachedWriter.Position;
                try
                {
                    d.Serialize(m_CachedWriter);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    brokenDatas.Add(d);
                }
                uint size = m_CachedWriter.Position - position;
                var array = m_CachedWriter.AsArray();
                // The length goes low byte first into the two placeholder bytes. For example, a
                // 300-byte payload (0x012C) puts 0x2C at position-2 and 0x01 at position-1.
                // Payloads must stay below 65536 bytes to be stored intact.
                array[position - 1] = (byte)(size >> 8);
                array[position - 2] = (byte)(size >> 0);
            }

            if (brokenDatas.Count == 0)
                return m_CachedWriter.ToArray();

            var validDatas = datas.Except(brokenDatas).ToList();
            Debug.LogError("Trying to re-serialize due to exception(s)\nBroken datas:\n"
                + string.Join("\n", brokenDatas.Select((d) => { return d.Name; }).ToArray()) + "Unbroken datas:\n"
                + string.Join("\n", validDatas.Select((d) => { return d.Name; }).ToArray()));
            return SerializeObject(validDatas);
        }

        /// <summary>
        /// Fills the given components from data. Each component's DataType must be unique, since
        /// ToDictionary throws on a duplicate key. Header ids with no matching component are
        /// skipped, with a warning if warnAboutUnusedTypes is set. A component that throws is
        /// logged, and reading continues at the next block boundary.
        /// </summary>
        public static void DeserializeObject(List<NetData> dataObjects, byte[] data, KeyValueStorage.FormatVersion formatVersion, bool warnAboutUnusedTypes)
        {
            Transport.NetworkReader reader = new Transport.NetworkReader(data);
            var types = DeserializeTypesHeader(reader);
            var dictionary = dataObjects.ToDictionary((d) => { return d.DataType; });
            // Tracks the components not yet met in the data. Each processed header entry is
            // removed, and whatever remains is reported as an error after the loop.
            var list = dictionary.Keys.ToList();

            for (int i = 0; i < types.Count; i++)
            {
                var type = types[i];

                UInt16 length = reader.ReadUInt16();
                UInt32 position = reader.Position;
                // This is the absolute offset where the next block's length prefix starts; for
                // example, position 10 with length 6 gives 16.
                UInt32 nextType = position + length;

                NetData d;
                bool found = dictionary.TryGetValue(type, out d);
                if (found)
                {
                    try
                    {
                        d.Deserialize(reader, formatVersion);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    // A read-size mismatch is only logged, because the Seek below still moves the
                    // reader to the right next block.
                    if (reader.Position != nextType)
                    {
                        Debug.LogErrorFormat("Error while reading data: {0} expected, {1} read",
                            length, reader.Position - position);
                    }
                }
                else if (warnAboutUnusedTypes)
                {
                    Debug.LogWarningFormat("Unused type while reading: {0}", type.Name);
                }

                bool last = i == types.Count - 1;
                // A block that is not the last must end strictly before the data ends, because at
                // least the next block's length must follow. The last block may end exactly at the
                // end, so with 20 bytes of data a nextType of 20 is valid only for the last block.
                bool bad = last ? nextType > reader.Length : nextType >= reader.Length;

                if (bad)
                {
                    Debug.LogErrorFormat("Unexpected end at {0}, expected to read {1}",
                        reader.Length, nextType);
                    // Stops reading here. The current type is not removed from list, so it is also
                    // reported as missing below.
                    break;
                }
                // Seeking realigns the reader after unknown types or misreads. The last block
                // needs no seek because nothing follows it.
                if (!last)
                    reader.Seek(nextType);

                list.Remove(type);
            }

            foreach (var leftOver in list)
                Debug.LogErrorFormat("Didn't find type in data: {0}", leftOver.Name);
        }

        public static void TestDeserialize(byte[] bytes, KeyValueStorage.FormatVersion formatVersion)
        {
            IEnumerable<NetDataType> netDataTypes;
            List<NetData> outDatas;
            TestDeserialize(bytes, formatVersion, out netDataTypes, out outDatas, false);
        }

        /// <summary>
        /// Checks a byte array strictly, without target components: each header id reads its own
        /// block through its TestDeserialize, and any length mismatch throws
        /// InvalidOperationException listing all header types. It never seeks, so every block must
        /// read exactly its stated length. If generateDatas is set, the non-null results are
        /// returned in datas; otherwise datas is null.
        /// </summary>
        public static void TestDeserialize(byte[] bytes, KeyValueStorage.FormatVersion formatVersion,
            out IEnumerable<NetDataType> headers, out List<NetData> datas, bool generateDatas)
        {
            Transport.NetworkReader reader = new Transport.NetworkReader(bytes);
            headers = DeserializeTypesHeader(reader);
            datas = generateDatas ? new List<NetData>() : null;

            foreach (var d in headers)
            {
                var size = reader.ReadUInt16();
                var pos = reader.Position;
                var data = d.TestDeserialize(reader, formatVersion);
                if (generateDatas && data != null)
                    datas.Add(data);

                if (reader.Position - pos != size)
                {
                    string exceptionText = string.Format("Error whilte reading data after {2}: {0} expected, {1} read\n", size, reader.Position - pos, d.Name);
                    exceptionText += "Types:\n" + string.Join("\n", headers.Select((t) => { return t.Name; }).ToArray());

                    throw new InvalidOperationException(exceptionText);
                }
            }
        }

        /// <summary>
        /// Prefixes each item with a bool that is true for null, and writes the payload only for
        /// non-null items. It must be paired with MakeNullableDeserializer.
        /// </summary>
        public static Serializer<T> MakeNullableSerializer<T>(Serializer<T> serializer) where T : class
        {
            return (Transport.NetworkWriter writer, T item) =>
            {
                bool isNull = (item == null);
                writer.Write(isNull);
                if (!isNull)
                    serializer(writer, item);
            };
        }

        public static Deserializer<T> MakeNullableDeserializer<T>(Deserializer<T> deserializer) where T : class
        {
            return (Transport.NetworkReader reader) =>
            {
                if (reader.ReadBoolean())
                    return null;
                return deserializer(reader);
            };
        }

        /// <summary>
        /// Writes a packed count, then each item. A null list writes a count of 0, so it reads back
        /// as an empty list, not as null.
        /// </summary>
        public static void SerializeList<T>(Transport.NetworkWriter writer, List<T> list, Serializer<T> itemSerializer)
        {
            uint length = (uint)(list == null ? 0 : list.Count);
            writer.WritePackedUInt32(length);

            if (list != null)
                for (int i = 0; i < length; ++i)
                    itemSerializer(writer, list[i]);
        }



        public static List<T> DeserializeList<T>(Transport.NetworkReader reader, Deserializer<T> itemDeserializer)
        {
            int length = (int)reader.ReadPackedUInt32();
            List<T> list = new List<T>();

            for (int i = 0; i < length; ++i)
                list.Add(itemDeserializer(reader));

            return list;
        }


        /// <summary>
        /// Items are written in the set's enumeration order. On reading, equal items collapse, so
        /// the count read and the final set size can differ.
        /// </summary>
        public static void SerializeHashSet<T>(Transport.NetworkWriter writer, HashSet<T> list, Serializer<T> itemSerializer)
        {
            uint length = (uint)(list == null ? 0 : list.Count);
            writer.WritePackedUInt32(length);

            if (list != null)
                foreach (T item in list)
                    itemSerializer(writer, item);
        }

        public static HashSet<T> DeserializeHashSet<T>(Transport.NetworkReader reader, Deserializer<T> itemDeserializer)
        {
            int length = (int)reader.ReadPackedUInt32();
            HashSet<T> list = new HashSet<T>();

            for (int i = 0; i < length; ++i)
                list.Add(itemDeserializer(reader));

            return list;
        }

        /// <summary>
        /// A stack enumerates from top to bottom, so reversing it writes the bottom first, and
        /// DeserializeStack pushes in read order to restore the same top. For example, after pushes
        /// of 1, 2, 3 the stack enumerates 3, 2, 1; it is written as 1, 2, 3 and pushed back with 3
        /// on top. Unlike SerializeList, this does not accept a null stack.
        /// </summary>
        public static void SerializeStack<T>(Transport.NetworkWriter writer, Stack<T> stack, Serializer<T> itemSerializer)
        {
            List<T> list = stack.Reverse().ToList();
            SerializeList(writer, list, itemSerializer);
        }

        public static Stack<T> DeserializeStack<T>(Transport.NetworkReader reader, Deserializer<T> itemDeserializer)
        {
            Stack<T> stack = new Stack<T>();
            var list = DeserializeList(reader, itemDeserializer);
            foreach (var item in list)
                stack.Push(item);
            return stack;
        }


        /// <summary>
        /// Writes all keys as one list, then all values as another. Pairing them on reading relies
        /// on Keys and Values enumerating in matching order, which Dictionary provides. The
        /// dictionary must not be null.
        /// </summary>
        public static void SerializeDictionary<TKey, TValue>(Transport.NetworkWriter writer, IDictionary<TKey, TValue> dictionary, Serializer<TKey> keySerializer, Serializer<TValue> valueSerializer)
        {
            List<TKey> keys = new List<TKey>(dictionary.Keys.Count);
            keys.AddRange(dictionary.Keys);
            List<TValue> values = new List<TValue>(dictionary.Values.Count);
            values.AddRange(dictionary.Values);

            SerializeList(writer, keys, keySerializer);
            SerializeList(writer, values, valueSerializer);
        }

        public static Dictionary<TKey, TValue> DeserializeDictionary<TKey, TValue>(Transport.NetworkReader reader, Deserializer<TKey> keyDeserializer, Deserializer<TValue> valueDeserializer)
        {
            List<TKey> keys = DeserializeList(reader, keyDeserializer);
            List<TValue> values = DeserializeList(reader, valueDeserializer);

            Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

            int count = keys.Count;
            // Mismatched counts mean the two lists were not written as a pair, so the data is
            // rejected. Duplicate keys are not rejected; the later value wins through the indexer.
            if (keys.Count != values.Count)
                throw new IndexOutOfRangeException("Dictionary counts don't match! Keys count: " + keys.Count + " values count: " + values.Count);

            for (int i = 0; i < count; ++i)
                dictionary[keys[i]] = values[i];

            return dictionary;
        }

        /// <summary>
        /// ReadPositionMark must read exactly what this writes, since NetDataAuto calls both at
        /// matching points. Both bodies are empty, so they add and read no bytes.
        /// </summary>
        public static void WritePositionMark(Transport.NetworkWriter writer)
        {
        }

        public static void ReadPositionMark(Transport.NetworkReader reader, string markName)
        {
        }

        #region prefabs

        /// <summary>
        /// The order of these lists does not affect the bytes, because SerializeObject sorts the
        /// components by SerializeOrder first.
        /// </summary>
        public static List<NetData> PlayerPrefabData(NetTransformData transformData, PlayerBuildingsData buildingsData, NetSubIdentityManagerData subIdentityData,
            PlayerData playerData, PlayerCreaturesData creaturesData)
        {
            return new List<NetData>() { transformData, playerData, buildingsData, subIdentityData, creaturesData };
        }

        public static List<NetData> ItemModelPrefabData(NetTransformData transformData, ItemModelData itemModelData, ThrowTriggerData throwTriggerData)
        {
            return new List<NetData>() { transformData, itemModelData, throwTriggerData };
        }

        public static List<NetData> BuildingPrefabData(NetTransformData transformData, BuildingData buildingData)
        {
            return new List<NetData>() { transformData, buildingData };
        }

        public static List<NetData> TilePrefabData(NetTransformData transformData, TileTemplateData tileData)
        {
            // Adds new sub-identity and sound components here instead of taking them from the
            // caller.
            return new List<NetData>() { transformData, tileData, new NetSubIdentityManagerData(), new SoundData() };
        }

        public static List<NetData> DayNightData(DayNightData dayNightControlData)
        {
            return new List<NetData>() { dayNightControlData, new HubDayCounterData() };
        }

        public static List<NetData> BlobData(NetTransformData netTransformData, BlobData blobData)
        {
            return new List<NetData>() { netTransformData, blobData };
        }

        #endregion
    }
}
