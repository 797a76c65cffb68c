namespace BrandNewUI {
    /// <summary>
    /// A class for holding prefabs <see cref="PrefabHolder"/>.
    /// </summary>
    public class GameInterfaceHolder : PrefabHolder<GameInterface> {

    }
}
