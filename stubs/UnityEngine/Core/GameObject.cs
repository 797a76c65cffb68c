// Stand-in for the Unity engine's GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its components in a list and answers lookups by walking the transform tree; unlike the
    /// engine, it has no static Find methods, no TryGetComponent, no BroadcastMessage or
    /// SendMessageUpwards, and no public scene property.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        // A prefab kept as an asset (or a copy being built): in no scene, never active, no messages.
        internal bool m_IsAsset;
        internal Scene m_Scene;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool isAsset, params Type[] components)
        {
            this.name = name;
            m_IsAsset = isAsset;
            m_Scene = isAsset ? default : SceneManager.SceneForNewObjects;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            Attach(m_Transform);
            EngineLoop.Register(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
        }

        public Transform transform => m_Destroyed ? throw Missing() : m_Transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any value is kept here, where the engine rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any string is stored here, where the engine throws for a tag that is not defined in
            // its tag list.
            set => m_Tag = value;
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => !m_IsAsset && ActiveChain;

        // Active itself and all its parents (a prefab's objects too, for the searches in its children and parents).
        bool ActiveChain => !m_Destroyed && m_ActiveSelf &&
            (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.ActiveChain);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
                return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            EngineLoop.HierarchyActiveChanged(this, was);
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        internal void SetAssetRecursive(bool isAsset)
        {
            m_IsAsset = isAsset;
            foreach (Transform child in m_Transform.m_Children)
                child.m_GameObject.SetAssetRecursive(isAsset);
        }

        internal void SetSceneRecursive(Scene scene)
        {
            m_Scene = scene;
            foreach (Transform child in m_Transform.m_Children)
                child.m_GameObject.SetSceneRecursive(scene);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                    m_Transform.ReplaceWith(new RectTransform());
                return m_Transform;
            }
            // A required interface or abstract class names no component to add: it is left to the object's other parts.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null)
                        AddComponent(t);
            // Nothing checks DisallowMultipleComponent here; the engine refuses a second such
            // component with an error.
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        IEnumerable<Component> Matching(Type type) =>
            m_Destroyed ? throw Missing() : m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => Matching(type).FirstOrDefault();

        public T[] GetComponents<T>() => Matching(typeof(T)).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(Matching(typeof(T)).Cast<T>());
        }

        // This object and its descendants, depth first, skipping inactive ones unless asked.
        IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !ActiveChain)
                yield break;
            yield return this;
            foreach (Transform child in m_Transform.m_Children.ToArray())
                foreach (GameObject go in child.m_GameObject.SelfAndDescendants(includeInactive))
                    yield return go;
        }

        IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.ActiveChain)
                    yield return t.m_GameObject;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            SelfAndDescendants(includeInactive).SelectMany(go => go.Matching(type)).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            SelfAndDescendants(includeInactive).SelectMany(go => go.Matching(typeof(T))).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        public Component GetComponentInParent(Type type) =>
            SelfAndAncestors(false).SelectMany(go => go.Matching(type)).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) =>
            SelfAndAncestors(includeInactive).SelectMany(go => go.Matching(typeof(T))).Cast<T>().ToArray();

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour mb in m_Components.OfType<MonoBehaviour>().ToArray())
                received |= Messages.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
