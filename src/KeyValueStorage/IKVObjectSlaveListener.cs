/*
 * Hook set stored in IKVObjectSlave.Listener, covering down changes, authority changes, typed and
 * raw commands and RPCs, and a forced up change.
 */
using Transport;

namespace KeyValueStorage
{
	public interface IKVObjectSlaveListener
	{
		void DownChange();

		void AuthorityChanged(bool hasAuthority);

		void ReceiveCommand<T>(T cmd) where T : CmdMsgBase;

		void ReceiveRpc<T>(T rpc) where T : RpcMsgBase;

		void ReceiveRawCommand(short msgType, byte[] cmd);

		void ReceiveRawRpc(short msgType, byte[] rpc);

		void ForceUpChange();
	}
}
