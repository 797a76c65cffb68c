// Stand-in for Unity's networking QosType (quality of service of a transport channel).
namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        ReliableSequenced = 5,
        ReliableFragmentedSequenced = 10,
    }
}
