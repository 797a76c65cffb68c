// Stand-in for the Unity engine's Behaviour.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (this is MonoBehaviour mb)
                    EngineLoop.EnabledChanged(mb);
                EnabledChanged();
            }
        }

        // For the engine's own behaviours that act when they are switched on or off.
        internal virtual void EnabledChanged() { }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }
}
