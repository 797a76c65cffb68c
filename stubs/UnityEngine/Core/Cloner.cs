// Stand-in for the Unity engine's Instantiate: copies an object, its children, components and their serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int MaxDepth = 10;

        // The engine's own bookkeeping, copied by hand, not field by field.
        static readonly HashSet<Type> s_CoreTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform)
        };

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays) =>
            Clone(original, parent, worldPositionStays, null, null);

        // The copy; a position and rotation given are set before the copy wakes.
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, worldPositionStays, null, position, rotation);
                case Component c:
                    return CloneGameObject(c.m_GameObject, parent, worldPositionStays, c, position, rotation);
                case ScriptableObject so:
                    return ScriptableObject.Create(so.GetType(), copy =>
                    {
                        CopyFields(so, copy, new Dictionary<Object, Object> { [so] = copy }, 0);
                        copy.name = so.name + "(Clone)";
                    });
                default:
                    // This is a shallow copy, so fields holding arrays or other references stay
                    // shared with the original, whereas Unity's Instantiate gives such an asset's
                    // copy its own data.
                    var asset = (Object)MemberwiseCopy(original);
                    asset.NewInstanceID();
                    asset.name = original.name + "(Clone)";
                    return asset;
            }
        }

        static object MemberwiseCopy(object o) =>
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);

        static Object CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Component wanted,
            Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = Build(original, map);
            root.name = original.name + "(Clone)";
            if (parent != null)
                root.m_Transform.SetParentQuiet(parent, false);
            Transform src = original.m_Transform, dst = root.m_Transform;
            if (parent == null || worldPositionStays)
            {
                dst.position = src.position;
                dst.rotation = src.rotation;
            }
            if (position.HasValue)
                dst.SetPositionAndRotation(position.Value, rotation.Value);
            root.SetAssetRecursive(parent != null && parent.m_GameObject.m_IsAsset);
            root.SetSceneRecursive(parent != null ? parent.m_GameObject.m_Scene : SceneManagement.SceneManager.SceneForNewObjects);
            // The whole copy wakes together, as one new hierarchy.
            EngineLoop.HierarchyActiveChanged(root, false);
            return wanted == null ? root : map[wanted];
        }

        // Makes the copies of the hierarchy as an asset (no messages), then copies the fields with the map complete.
        static GameObject Build(GameObject original, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = BuildTree(original, null, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
                CopyComponent(p.Key, p.Value, map);
            return root;
        }

        static GameObject BuildTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Type[] rect = original.m_Transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            var copy = new GameObject(original.name, true, rect)
            {
                layer = original.layer,
                tag = original.tag,
                hideFlags = original.hideFlags
            };
            copy.m_ActiveSelf = original.m_ActiveSelf;
            map[original] = copy;
            foreach (Component c in original.m_Components.Where(c => !c.m_Destroyed))
            {
                Component cc;
                if (c is Transform)
                    cc = copy.m_Transform;
                else
                {
                    cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(cc);
                    EngineLoop.ComponentAdded(cc);
                }
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            if (parent != null)
                copy.m_Transform.SetParentQuiet(parent, false);
            copy.m_Transform.CopyLocal(original.m_Transform);
            foreach (Transform child in original.m_Transform.m_Children.ToArray())
                BuildTree(child.m_GameObject, copy.m_Transform, map, pairs);
            return copy;
        }

        static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b)
                ((Behaviour)to).m_Enabled = b.m_Enabled;
            CopyFields(from, to, map, 0);
        }

        // Copies the fields declared below the engine's core types: every field of the engine's own
        // components, the serialized fields (public or [SerializeField]) of the game's scripts.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            if (from is ISerializationCallbackReceiver before)
                before.OnBeforeSerialize();
            bool engineComponent = from is Component;
            for (Type t = from.GetType(); t != null && t != typeof(object) && !s_CoreTypes.Contains(t); t = t.BaseType)
            {
                bool allFields = engineComponent && t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!allFields && !IsSerialized(f))
                        continue;
                    object value = f.GetValue(from);
                    if (TryCopyValue(value, map, depth, allFields, out object copy))
                        f.SetValue(to, copy);
                }
            }
            if (to is ISerializationCallbackReceiver after)
                after.OnAfterDeserialize();
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        // The value the copy gets: references into the copied hierarchy point at the copies, lists, arrays
        // and [Serializable] objects are copied, an AnimationCurve (which the stand-in never changes) is
        // shared; false for what the engine would not serialize.
        static bool TryCopyValue(object value, Dictionary<Object, Object> map, int depth, bool keepOther, out object copy)
        {
            copy = value;
            switch (value)
            {
                // Unity's serializer keeps no null list, array or [Serializable] object in a
                // script's serialized field, so its clone gets an empty or new one there; this
                // stub copies the null as it is.
                case null:
                case string _:
                    return true;
                case Object o:
                    copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                    return true;
                case Delegate _:
                    return keepOther;
                case AnimationCurve _:
                    return true;
            }
            Type type = value.GetType();
            if (type.IsValueType)
                return true;
            if (depth >= MaxDepth)
                return keepOther;
            if (value is Array array)
            {
                Array a = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCopyValue(array.GetValue(i), map, depth + 1, keepOther, out object item))
                        a.SetValue(item, i);
                copy = a;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                    list.Add(TryCopyValue(element, map, depth + 1, keepOther, out object item) ? item : null);
                copy = list;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is IEnumerable))
            {
                object o = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, o, map, depth + 1);
                copy = o;
                return true;
            }
            return keepOther;
        }
    }
}
