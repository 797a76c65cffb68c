// Stand-in for Unity's UI: Graphic, the base of the drawn UI components (UnityEngine.UI). Drawing does nothing;
// the values given are kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        private Color m_Color = Color.white;
        private Material m_Material;

        public static Material defaultGraphicMaterial => s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default")));

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        /// <summary>The material given, or the default UI material while none is.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial;
            set => m_Material = value;
        }

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => GetComponent<RectTransform>();

        /// <summary>Fades the drawn alpha; drawing does nothing here.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }
    }
}
