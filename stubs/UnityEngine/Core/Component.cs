// Stand-in for the Unity engine's Component.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => Live;

        public Transform transform => Live?.transform;

        // The object this component is on; using a destroyed component throws, as in the engine.
        GameObject Live => m_Destroyed ? throw Missing() : m_GameObject;

        public string tag
        {
            get => Live.tag;
            set => Live.tag = value;
        }

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
                m_GameObject.name = value;
            else
                base.SetName(value);
        }

        public bool CompareTag(string tag) => Live.CompareTag(tag);

        public T GetComponent<T>() => Live.GetComponent<T>();

        public Component GetComponent(Type type) => Live.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => Live.TryGetComponent(out component);

        public T[] GetComponents<T>() => Live.GetComponents<T>();

        public Component[] GetComponents(Type type) => Live.GetComponents(type);

        public void GetComponents<T>(List<T> results) => Live.GetComponents(results);

        public T GetComponentInChildren<T>() => Live.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => Live.GetComponentInChildren<T>(includeInactive);

        public Component GetComponentInChildren(Type type) => Live.GetComponentInChildren(type, false);

        public T[] GetComponentsInChildren<T>() => Live.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Live.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(List<T> results) => Live.GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) =>
            Live.GetComponentsInChildren(includeInactive, result);

        public T GetComponentInParent<T>() => Live.GetComponentInParent<T>();

        public Component GetComponentInParent(Type type) => Live.GetComponentInParent(type);

        public T[] GetComponentsInParent<T>() => Live.GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => Live.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => Live.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) =>
            Live.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => Live.SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options) =>
            Live.SendMessage(methodName, value, options);
    }
}
