// Stand-in for Unity's UI: ContentSizeFitter, which sizes an object to its content (UnityEngine.UI). Layout does
// nothing here; the setting is kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }
    }
}
