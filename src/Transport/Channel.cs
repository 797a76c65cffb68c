/*
 * Channel ids: Invalid is -1, the two reliable sequenced kinds are 0 and 1, and Unreliable is 2.
 */
namespace Transport
{
	public enum Channel
	{
		Invalid = -1,
		ReliableSequenced,
		ReliableFragmentedSequenced,
		Unreliable
	}
}
