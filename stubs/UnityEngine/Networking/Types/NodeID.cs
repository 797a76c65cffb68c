// Stand-in for Unity's networking NodeID (the id of a member of a match).
namespace UnityEngine.Networking.Types
{
    public enum NodeID : ushort
    {
        Invalid = 0,
    }
}
