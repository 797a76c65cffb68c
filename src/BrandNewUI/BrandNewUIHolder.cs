namespace BrandNewUI {
    /// <summary>
    /// A class for holding prefabs <see cref="PrefabHolder"/>.
    /// </summary>
    public class BrandNewUIHolder : PrefabHolder<BrandNewUI> {
    }
}
