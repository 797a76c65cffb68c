using System.Collections;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;

namespace Transport
{
    /// <summary>
    /// Finds this machine's addresses from its own network interfaces, without asking any
    /// outside service. LocalIP is the first IPv4 address of an interface that is up, or the
    /// loopback address when there is none. The external address is known only when an
    /// interface holds a public IPv4 address itself; behind a router, or with no network, the
    /// lookup fails: GotExternalIP stays false and ExternalIP empty.
    /// </summary>
    public class IPFinder
    {
        public string LocalIP { get; private set; }
        public string ExternalIP { get; private set; }
        public bool GotExternalIP { get; private set; }

        public IPFinder()
        {
            var local = InterfaceAddresses().FirstOrDefault(a => !IPAddress.IsLoopback(a));
            LocalIP = local != null ? local.ToString() : TransportUtility.Localhost;
            ExternalIP = "";
        }

        /// <summary>
        /// A coroutine: yield it, then read GotExternalIP and ExternalIP.
        /// </summary>
        public IEnumerator GetExternalAddressAsync()
        {
            var external = InterfaceAddresses().FirstOrDefault(IsPublic);
            GotExternalIP = external != null;
            if (GotExternalIP)
                ExternalIP = external.ToString();
            else
                Debug.LogWarning("[IPFinder] No public address on this machine's interfaces; the external address is unknown");
            yield break;
        }

        static IPAddress[] InterfaceAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(u => u.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .ToArray();
        }

        /// <summary>
        /// False for loopback (127/8), private (10/8, 172.16/12, 192.168/16), shared (100.64/10),
        /// link-local (169.254/16) and unspecified (0/8) addresses.
        /// </summary>
        static bool IsPublic(IPAddress address)
        {
            var b = address.GetAddressBytes();
            return !(b[0] == 0 || b[0] == 10 || b[0] == 127
                || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
                || (b[0] == 192 && b[1] == 168)
                || (b[0] == 100 && b[1] >= 64 && b[1] <= 127)
                || (b[0] == 169 && b[1] == 254));
        }
    }
}
