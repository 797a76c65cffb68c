using UnityEngine.Networking.Types;

// Stand-in for Unity's networking Utility: the source id of this program.
namespace UnityEngine.Networking
{
    public static class Utility
    {
        private static readonly SourceID s_SourceId = (SourceID)(ulong)new System.Random().NextInt64(0, long.MaxValue);

        /// <summary>Drawn once per process, like a device id.</summary>
        public static SourceID GetSourceID()
        {
            return s_SourceId;
        }
    }
}
