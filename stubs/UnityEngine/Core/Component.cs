// Stand-in for the Unity engine's Component.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Forwards each lookup and message to the object it is on and throws once destroyed, but lacks
    /// many engine members, such as TryGetComponent, GetComponent by Type, BroadcastMessage and
    /// SendMessage without options.
    /// </summary>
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

        public T[] GetComponents<T>() => Live.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => Live.GetComponents(results);

        public T GetComponentInChildren<T>() => Live.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => Live.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => Live.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Live.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(List<T> results) => Live.GetComponentsInChildren(false, results);

        public T GetComponentInParent<T>() => Live.GetComponentInParent<T>();

        public T[] GetComponentsInParent<T>(bool includeInactive) => Live.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName, SendMessageOptions options) => Live.SendMessage(methodName, null, options);
    }
}
