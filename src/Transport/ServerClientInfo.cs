/*
 * Server-side client record that also carries the client's current NetworkConnection.
 */
namespace Transport
{
    public class ServerClientInfo : ClientInfo
    {
        public NetworkConnection Connection { get; set; }
    }
}
