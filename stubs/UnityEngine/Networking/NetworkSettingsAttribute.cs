using System;

// Stand-in for Unity's high-level networking NetworkSettingsAttribute: the channel a
// NetworkBehaviour sends on.
namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkSettingsAttribute : Attribute
    {
        public int channel;
    }
}
