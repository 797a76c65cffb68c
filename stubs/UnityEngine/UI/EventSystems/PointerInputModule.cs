// Stand-in for Unity's UI: PointerInputModule; only its pointer ids are used (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
    public abstract class PointerInputModule : UIBehaviour
    {
        public const int kMouseLeftId = -1;
    }
}
