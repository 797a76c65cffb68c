/*
 * Raises TinkeringRequested with a UID and offers AuthPerformAfterTinkering, which takes a sender
 * UID.
 */
using System;
using KeyValueStorage;

namespace NetObjects
{
	public interface ITinkerable
	{
		event Action<UID> TinkeringRequested;

		void AuthPerformAfterTinkering(UID sender);
	}
}
