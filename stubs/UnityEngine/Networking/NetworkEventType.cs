// Stand-in for Unity's networking NetworkEventType (what a transport receive returns).
namespace UnityEngine.Networking
{
    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3,
    }
}
