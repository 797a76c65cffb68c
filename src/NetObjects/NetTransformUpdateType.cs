/*
 * Net transform update kinds: sending or receiving an RPC or data.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum NetTransformUpdateType
	{
		SendRpc,
		SendData,
		ReceiveRpc,
		ReceiveData
	}
}
