/*
 * A prefab holder typed for the world map tab controller.
 */
namespace BrandNewUI
{
    public class WorldmapTabHolder : PrefabHolder<WorldmapTabController>
    {
    }
}
