/*
 * Callback type invoked with one NetworkMessage.
 */
namespace Transport
{
	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);
}
