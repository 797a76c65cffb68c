// Stand-in for Unity's UI: LayoutElement, the sizes that a layout group gives an object (UnityEngine.UI). Layout does
// nothing here; the sizes are kept, -1 for unset.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;

        public float minHeight { get; set; } = -1f;

        public float preferredWidth { get; set; } = -1f;

        public float preferredHeight { get; set; } = -1f;
    }
}
