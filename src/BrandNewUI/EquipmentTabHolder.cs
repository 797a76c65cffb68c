/*
 * Binds the equipment tab controller type to a prefab holder.
 */
namespace BrandNewUI
{
	public class EquipmentTabHolder : PrefabHolder<EquipmentTabController>
	{
	}
}
