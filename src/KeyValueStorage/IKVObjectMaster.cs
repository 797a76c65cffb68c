/*
 * Extends IKVObject with owner, observer and updated-client lists, previous data, a
 * permanent-owner flag, and Launder over given receivers.
 */
using System.Collections.Generic;
using Transport;

namespace KeyValueStorage
{
	public interface IKVObjectMaster : IKVObject
	{
		IEnumerable<ClientId> UpdatedOnClients { get; }

		IEnumerable<ClientId> Observers { get; }

		ClientId OwnerId { get; }

		byte[] OldData { get; }

		bool HasPermanentOwner { get; }

		void Launder(IEnumerable<ClientId> receivers);
	}
}
