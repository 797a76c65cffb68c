// Stand-in for Unity's UI: BaseEventData, the data that an event carries to its handlers (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }

        public bool used { get; private set; }

        public void Use() => used = true;
    }
}
