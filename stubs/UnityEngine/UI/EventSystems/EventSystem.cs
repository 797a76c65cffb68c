// Stand-in for Unity's UI: EventSystem, which keeps the selected object and whether the pointer is over the UI
// (UnityEngine.EventSystems).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;

        // The object that the pointer entered last and has not left; ExecuteEvents keeps it.
        internal GameObject m_PointerOver;

        /// <summary>The first enabled event system, or null while none is enabled.</summary>
        public static EventSystem current => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        /// <summary>True while the pointer is over an active object of the UI.</summary>
        public bool IsPointerOverGameObject() => m_PointerOver != null && m_PointerOver.activeInHierarchy;

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
