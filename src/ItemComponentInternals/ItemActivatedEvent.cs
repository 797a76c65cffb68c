/*
 * Item event payload holding a single Active flag, false by default.
 */
namespace ItemComponentInternals
{
	public struct ItemActivatedEvent
	{
		public bool Active;
	}
}
