// Stand-in for Unity's networking SourceID (the id of this program towards the matchmaking service).
namespace UnityEngine.Networking.Types
{
    public enum SourceID : ulong
    {
        Invalid = ulong.MaxValue,
    }
}
