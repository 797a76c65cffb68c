/*
 * Pairs a tutorial event type with a string value that the constructor makes optional.
 */
namespace NetObjects
{
    public struct TutorialEvent
    {
        public TutorialEventType Type;
        public string Value;

        public TutorialEvent(TutorialEventType type, string value = "")
        {
            Type = type;
            Value = value;
        }
    }
}
