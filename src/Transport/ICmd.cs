/*
 * Internal addressed command that also carries a settable ushort CmdServerKey.
 */
namespace Transport
{
	internal interface ICmd : IAddressedMsg
	{
		ushort CmdServerKey { get; set; }
	}
}
