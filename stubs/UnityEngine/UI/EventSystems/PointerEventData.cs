// Stand-in for Unity's UI: PointerEventData, the data of a mouse event (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;

        public Vector2 position { get; set; }

        public Vector2 scrollDelta { get; set; }

        public InputButton button { get; set; }

        public int clickCount { get; set; }

        public GameObject pointerEnter { get; set; }

        /// <summary>
        /// Settable and stored here; in Unity it is read-only, taken from the press raycast's
        /// camera.
        /// </summary>
        public Camera pressEventCamera { get; set; }

        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
    }
}
