using UnityEngine;

namespace BrandNewUI
{
    /// <summary>
    /// Holds a UI prefab and puts one instance of it under itself, on Awake or on first use; the
    /// holder converts to that instance.
    /// </summary>
    public class PrefabHolder<T> : MonoBehaviour where T : Component
    {
        [SerializeField]
        private T m_Prefab;

        private T m_Instance;

        public T Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = Instantiate(m_Prefab, transform, false);
                return m_Instance;
            }
        }

        protected virtual void Awake()
        {
            _ = Instance;
        }

        public static implicit operator T(PrefabHolder<T> holder)
        {
            return holder == null ? null : holder.Instance;
        }
    }
}
