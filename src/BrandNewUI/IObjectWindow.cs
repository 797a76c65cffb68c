/*
 * Pairs an ObjectUID getter with SetObjectUID to bind a window to an object.
 */
using KeyValueStorage;

namespace BrandNewUI
{
	public interface IObjectWindow
	{
		UID ObjectUID { get; }

		void SetObjectUID(UID objectUID);
	}
}
