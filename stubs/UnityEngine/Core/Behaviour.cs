// Stand-in for the Unity engine's Behaviour.
namespace UnityEngine
{
    public class Behaviour : Component
    {
    }
}
