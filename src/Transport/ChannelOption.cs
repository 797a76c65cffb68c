/*
 * Channel options numbered from 1: pending buffers, fragmentation and packet size.
 */
namespace Transport
{
	public enum ChannelOption
	{
		MaxPendingBuffers = 1,
		AllowFragmentation,
		MaxPacketSize
	}
}
