// Stand-in for the Unity engine's Component.
namespace UnityEngine
{
    public class Component : Object
    {
    }
}
