// Stand-in for the Unity engine's JsonUtility: JSON of the serialized fields (public or [SerializeField]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The fields the engine serializes, base class first, below the engine's core types.
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject)
                 && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (Cloner.IsSerialized(f))
                        yield return f;
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            // Any type is built here, MonoBehaviour and ScriptableObject types included, unlike
            // Unity, which throws ArgumentException when asked for a new instance of those and
            // only fills existing ones through FromJsonOverwrite.
            object obj = Create(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                Populate(objectToOverwrite, doc.RootElement);
        }

        static object Create(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        static void Populate(object obj, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object)
                return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out JsonElement v))
                    f.SetValue(obj, Read(f.FieldType, v, f.GetValue(obj)));
            if (obj is ISerializationCallbackReceiver receiver)
                receiver.OnAfterDeserialize();
        }

        static object Read(Type type, JsonElement e, object existing)
        {
            if (e.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? existing : null;
            if (type == typeof(string))
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (type == typeof(bool))
                return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (type.IsEnum)
                return Enum.ToObject(type, e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : e.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
            {
                object number = e.ValueKind == JsonValueKind.String ? e.GetString()
                    : type == typeof(float) || type == typeof(double) ? e.GetDouble() : (object)e.GetDecimal();
                return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type))
                return existing;
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                if (e.ValueKind != JsonValueKind.Array)
                    return Array.CreateInstance(elementType, 0);
                Array a = Array.CreateInstance(elementType, e.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                    a.SetValue(Read(elementType, item, null), i++);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elementType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                if (e.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in e.EnumerateArray())
                        list.Add(Read(elementType, item, null));
                return list;
            }
            object obj = existing ?? Create(type);
            Populate(obj, e);
            return obj;
        }
    }
}
