namespace Transport
{
	/// <summary>
	/// Message counts and total sizes, as unsigned 32-bit values.
	/// </summary>
	public struct MessageStat
	{
		public uint Count;

		public uint TotalSize;
	}
}
