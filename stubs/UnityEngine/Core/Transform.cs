// Stand-in for the Unity engine's Transform.
namespace UnityEngine
{
    public class Transform : Component
    {
    }
}
