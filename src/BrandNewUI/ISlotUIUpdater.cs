/*
 * Slot updater lifecycle: Initialize with an Item, and Terminate when done.
 */
namespace BrandNewUI
{
	public interface ISlotUIUpdater
	{
		void Initialize(Item item);

		void Terminate();
	}
}
