// Stand-in for Unity's networking NetworkError (the error codes of the low-level transport).
namespace UnityEngine.Networking
{
    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        NoResources = 4,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
        DNSFailure = 11,
    }
}
