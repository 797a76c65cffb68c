// Stand-in for Unity's UI: GridLayoutGroup, which places its children in a grid (UnityEngine.UI). Layout does nothing
// here; the settings are kept.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }

        public int constraintCount { get; set; } = 2;
    }
}
