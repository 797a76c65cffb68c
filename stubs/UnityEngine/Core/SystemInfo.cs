// Stand-in for the Unity engine's SystemInfo.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        // Stable per machine: a hash of the machine's id (or its name where there is none). Two processes of
        // one machine share it; the start may set another for one of them.
        public static string deviceUniqueIdentifier { get; set; } = ComputeDeviceId();

        static string ComputeDeviceId()
        {
            string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(id));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
