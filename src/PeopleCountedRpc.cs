/*
 * Empty RPC message that PeopleCounter sends so that its handler blinks the light.
 */
using Transport;

public class PeopleCountedRpc : RpcMsgBase
{
	public override CustomMsgType MsgType => CustomMsgType.PeopleCountedRpc;
}
