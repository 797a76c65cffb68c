/*
 * Packet buffer contract: reset, emptiness check, TryWrite of bytes, and sending on a channel id.
 */
namespace Transport
{
	public interface IChannelPacket
	{
		void Reset();

		bool IsEmpty();

		bool TryWrite(byte[] bytes, int numBytes);

		bool SendToTransport(NetworkConnection conn, int channelId);
	}
}
