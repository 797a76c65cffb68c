/*
 * Exposes a byte count through GetBytesCount.
 */
namespace Transport
{
	public interface INetStats
	{
		int GetBytesCount();
	}
}
