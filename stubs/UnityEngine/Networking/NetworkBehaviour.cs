using System.Reflection;

// Stand-in for Unity's high-level networking NetworkBehaviour: a script of a networked object.
// Plain: it synchronises nothing.
namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>The channel of the class's NetworkSettings attribute, 0 without one.</summary>
        public virtual int GetNetworkChannel()
        {
            var settings = GetType().GetCustomAttribute<NetworkSettingsAttribute>();
            return settings != null ? settings.channel : 0;
        }
    }
}
