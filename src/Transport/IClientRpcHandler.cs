/*
 * Sends typed or raw RPCs; both default to ReliableFragmentedSequenced with forceLaunder true,
 * while invokeLocally must always be given.
 */
namespace Transport
{
	public interface IClientRpcHandler
	{
		void SendRPC<T>(T rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true) where T : RpcMsgBase;

		void SendRawRpc(short msgType, byte[] rpc, uint receiver, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true);
	}
}
