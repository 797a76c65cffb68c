// Stand-in for the Unity engine's GameObject.
namespace UnityEngine
{
    public class GameObject : Object
    {
    }
}
