// Stand-in for Unity's UI: ColorBlock, the tints of a Selectable in its states (UnityEngine.UI).
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color pressedColor { get; set; }

        public Color disabledColor { get; set; }
    }
}
