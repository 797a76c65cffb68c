using System.Collections.Generic;

namespace Transport
{
	/// <summary>
	/// Message counts and total sizes, as unsigned 32-bit values.
	/// </summary>
	public struct MessageStat
	{
		public uint Count;

		public uint TotalSize;

		/// <summary>
		/// Counts one message of msgType in stats, measuring its size by serializing it into writer.
		/// </summary>
		public static void Add(Dictionary<short, MessageStat> stats, NetworkWriter writer, short msgType, MessageBase msg)
		{
			MessageStat msgStat;
			if (!stats.TryGetValue(msgType, out msgStat))
				msgStat = new MessageStat();

			msgStat.Count += 1;
			writer.SeekZero();
			msg.Serialize(writer);
			msgStat.TotalSize += writer.Position;

			stats[msgType] = msgStat;
		}
	}
}
