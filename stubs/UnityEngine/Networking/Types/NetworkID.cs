// Stand-in for Unity's networking NetworkID (the id of a match on the matchmaking service).
namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
        Invalid = ulong.MaxValue,
    }
}
