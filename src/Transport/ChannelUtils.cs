/*
 * Classifies transport channels: every channel except Unreliable counts as reliable and sequenced,
 * and only ReliableFragmentedSequenced counts as fragmented.
 */
namespace Transport
{
	public static class ChannelUtils
	{
		public static bool IsFragmented(this Channel ch)
		{
			return ch == Channel.ReliableFragmentedSequenced;
		}

		public static bool IsReliable(this Channel ch)
		{
			return ch != Channel.Unreliable;
		}

		public static bool IsSequenced(this Channel ch)
		{
			return ch != Channel.Unreliable;
		}
	}
}
