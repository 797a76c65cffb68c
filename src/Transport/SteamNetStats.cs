/*
 * Two byte counters behind INetStats: one sums whatever AddBytes is given, the other reads Unity's
 * outgoing user byte total from NetworkTransport.
 */
using System.Security.Cryptography;
using Transport;

namespace Transport
{
	public class SteamNetStats : INetStats
	{
		private int m_BytesCount;

		public int GetBytesCount()
		{
			return m_BytesCount;
		}

		public void AddBytes(int bytes)
		{
			m_BytesCount += bytes;
		}
	}

	public class UnityNetStats : INetStats
	{
		public int GetBytesCount()
		{
			return UnityEngine.Networking.NetworkTransport.GetOutgoingUserBytesCount();
		}
	}
}
