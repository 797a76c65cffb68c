// Stand-in for the Unity engine's Object.
namespace UnityEngine
{
    public class Object
    {
    }
}
