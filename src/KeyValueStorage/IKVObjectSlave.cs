/*
 * Replica-side key-value object that exposes authority and dirty flags and pushes data and
 * tile-code changes through UpChange calls. It sends typed or raw commands and RPCs, and holds a
 * settable IKVObjectSlaveListener whose hooks mirror these sends.
 */
using System.Collections.Generic;
using Transport;

namespace KeyValueStorage
{
	public interface IKVObjectSlave : IKVObject
	{
		IKVObjectSlaveListener Listener { get; set; }

		bool Authority { get; }

		byte[] OldData { get; }

		bool Dirty { get; }

		void ForceUpChange();

		IEnumerable<KVObjectSlaveStat> LastUpdates(uint n);

		void Launder();

		void UpChangeTileCode(ushort tileCode);

		void UpChange(byte[] newData, FormatVersion newFormat);

		void SendCommand<T>(T cmd) where T : CmdMsgBase;

		/// <summary>
		/// Only invokeLocally must be given; channel defaults to ReliableFragmentedSequenced and
		/// forceLaunder to true, as on SendRawRpc.
		/// </summary>
		void SendRPC<T>(T rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true) where T : RpcMsgBase;

		void SendRawCommand(short msgType, byte[] cmd);

		void SendRawRpc(short msgType, byte[] rpc, bool invokeLocally, Channel channel = Channel.ReliableFragmentedSequenced, bool forceLaunder = true);
	}
}
