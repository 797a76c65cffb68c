/*
 * Named tab of a given TabType, shown or hidden through SetActive.
 */
namespace BrandNewUI
{
	public interface ITabController
	{
		string Name { get; }

		TabType TabType { get; }

		void SetActive(bool active);
	}
}
