/*
 * A prefab holder typed for the workshop tab controller.
 */
namespace BrandNewUI
{
	public class WorkshopTabHolder : PrefabHolder<WorkshopTabController>
	{

	}
}
