// Stand-in for Unity's UI: UIBehaviour, the base of the UI components (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
