// The scene files are not written: a scene is built here as its objects, their components and the serialized fields
// that the engine would read from the file. The game's types are named as text and found in the game's assembly, so
// the start builds with whatever part of the game compiles; a type that is missing is reported and left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class SceneBuilder
    {
        const BindingFlags InstanceFields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int FillDepth = 3;

        static readonly Assembly s_Game = Assembly.Load("Assembly-CSharp");
        static readonly HashSet<string> s_Reported = new HashSet<string>();

        // Components that a scene holds once: a field of such a type is set to that one, not to a new object.
        static readonly Dictionary<Type, Component> s_Shared = new Dictionary<Type, Component>();

        // A type of the game by its full name, or null (reported once) when it is not in the build.
        public static Type GameType(string fullName)
        {
            Type t = s_Game.GetType(fullName);
            if (t == null && s_Reported.Add(fullName))
                Debug.LogWarning("start: " + fullName + " is not in the build; left out of the scene");
            return t;
        }

        // A UI object under the parent (a root when the parent is null), with the named components of the game.
        public static GameObject Obj(string name, Transform parent, params string[] gameTypes)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent == null)
                go.SetActive(false);
            else
                go.transform.SetParent(parent, false);
            foreach (string t in gameTypes)
                Add(go, t);
            return go;
        }

        // Adds the game's component of that name; null when the type is not in the build.
        public static Component Add(GameObject go, string gameType)
        {
            Type t = GameType(gameType);
            return t == null ? null : go.GetComponent(t) ?? go.AddComponent(t);
        }

        // The component of that game type on the object, or null.
        public static Component Get(GameObject go, string gameType)
        {
            Type t = GameType(gameType);
            return t == null ? null : go.GetComponent(t);
        }

        // Makes the component the one that fields of its type (and of its base types in the game) refer to.
        public static void Share(Component c)
        {
            if (c == null)
                return;
            for (Type t = c.GetType(); t != null && t.Assembly == s_Game; t = t.BaseType)
                s_Shared[t] = c;
        }

        public static void ClearShared() => s_Shared.Clear();

        // Sets a serialized field (private ones too) of a component or asset; nothing when the target is missing.
        public static void Set(object target, string field, object value)
        {
            if (target == null)
                return;
            FieldInfo f = FindField(target.GetType(), field);
            if (f == null)
                throw new MissingFieldException(target.GetType().FullName, field);
            f.SetValue(target, value);
        }

        // Sets a static property or field of a game type, as loading an asset into it does.
        public static void SetStatic(string gameType, string member, object value)
        {
            Type t = GameType(gameType);
            if (t == null)
                return;
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            PropertyInfo p = t.GetProperty(member, flags);
            if (p != null)
                p.SetValue(null, value);
            else
                t.GetField(member, flags).SetValue(null, value);
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, InstanceFields);
                if (f != null)
                    return f;
            }
            return null;
        }

        // The fields the engine serializes (public or [SerializeField]) of the game's own classes, base class first.
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t.Assembly == s_Game; t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        yield return f;
        }

        // Fills what the scene file would have set and was not set by hand: a field that refers to a component gets a
        // new child object with that component (or the scene's shared one; a field named as a prefab gets a prefab
        // asset), a GameObject or Transform field a new child, an asset field a new asset, a sprite a blank one; arrays,
        // lists, strings and serializable classes are never null once the engine has loaded them.
        public static void Fill(object target) => Fill(target, target as Component, 0);

        static void Fill(object target, Component owner, int depth)
        {
            if (target is Component hint && hint.GetType().FullName == "BrandNewUI.KeyHint")
                KeyHint(hint);
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                if (value is Object o ? (bool)o : value != null)
                    continue;
                object made = Make(f.FieldType, f.Name, owner, depth);
                if (made != null)
                    f.SetValue(target, made);
            }
        }

        static object Make(Type type, string fieldName, Component owner, int depth)
        {
            if (type == typeof(string))
                return "";
            if (type == typeof(AnimationCurve))
                return new AnimationCurve();
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return System.Activator.CreateInstance(type);
            if (!typeof(Object).IsAssignableFrom(type))
            {
                if (!type.IsClass || type.IsAbstract || !type.IsDefined(typeof(SerializableAttribute), false) || typeof(Delegate).IsAssignableFrom(type)
                    || type.GetConstructor(Type.EmptyTypes) == null || depth >= FillDepth)
                    return null;
                object plain = System.Activator.CreateInstance(type);
                Fill(plain, owner, depth + 1);
                return plain;
            }
            if (type == typeof(Sprite))
                return BlankSprite();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract)
                    return null;
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                Fill(asset, null, depth + 1);
                return asset;
            }
            if (owner == null || depth >= FillDepth)
                return null;
            if (s_Shared.TryGetValue(type, out Component shared))
                return shared;
            string name = ObjectName(fieldName);
            if (type == typeof(GameObject))
                return Obj(name, owner.transform);
            if (type == typeof(Transform) || type == typeof(RectTransform))
                return Obj(name, owner.transform).transform;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            bool prefab = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            GameObject go = prefab ? EngineLoop.NewPrefab(type.Name) : Obj(name, owner.transform);
            if (prefab)
                go.AddComponent<RectTransform>();
            Component c = go.GetComponent(type) ?? go.AddComponent(type);
            Fill(c, c, depth + 1);
            return c;
        }

        // A key hint shows its action's key and a text (a localization id), or the key's name. What the start has not
        // set follows from the hint's object name: a back hint (BackHint) shows the Back action and "Back"; another
        // shows the name of its action's key (Accept until the code sets another); one named for the pad
        // (PadStartHint) shows on a gamepad only.
        static void KeyHint(Component hint)
        {
            Type type = hint.GetType();
            if (!string.IsNullOrEmpty((string)FindField(type, "m_Hint").GetValue(hint)) || (bool)FindField(type, "m_IsShowKeyHintText").GetValue(hint))
                return;
            string name = hint.gameObject.name;
            bool back = name.Contains("Back");
            FieldInfo action = FindField(type, "m_Action");
            if ((int)action.GetValue(hint) == 0)
                action.SetValue(hint, Enum.Parse(action.FieldType, back ? "Back" : "Accept"));
            if (back)
                Set(hint, "m_Hint", "Simple:Back");
            else
                Set(hint, "m_IsShowKeyHintText", true);
            if (name.Contains("Pad"))
                Set(hint, "m_ShowingType", Enum.Parse(FindField(type, "m_ShowingType").FieldType, "OnlyGamePad"));
        }

        // "m_StartButton" names its object "StartButton".
        public static string ObjectName(string fieldName)
        {
            string name = fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName;
            return name.Length == 0 ? fieldName : char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        // Missing art: a blank sprite.
        public static Sprite BlankSprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));

        // Fills every component of the game under the object (inactive ones too), after the hand-set fields.
        public static void FillTree(GameObject root)
        {
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
                if (mb.GetType().Assembly == s_Game)
                    Fill(mb);
        }

        // Ends the build of a scene: fills the roots' fields, then puts them in play, so that their objects wake up
        // as the engine wakes a loaded scene, every field already set.
        public static void Finish(params GameObject[] roots)
        {
            foreach (GameObject root in roots)
                FillTree(root);
            foreach (GameObject root in roots)
                root.SetActive(true);
        }

        // Objects and components of a list in one array of the field's element type.
        public static Array ArrayOf(string gameType, IEnumerable items)
        {
            Type t = GameType(gameType);
            object[] list = items.Cast<object>().Where(i => i != null).ToArray();
            Array array = Array.CreateInstance(t ?? typeof(Object), list.Length);
            Array.Copy(list, array, list.Length);
            return array;
        }
    }
}
