/*
 * Internal message addressing made of a receiver id and whether a receiver is required.
 */
namespace Transport
{
	internal interface IAddressedMsg
	{
		uint Receiver { get; }

		bool RequireReceiver { get; }
	}
}
