// Stand-in for Unity's UI: Image, a Graphic that shows a Sprite (UnityEngine.UI).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public Type type { get; set; }

        public bool preserveAspect { get; set; }

        /// <summary>The filled part of a Filled image, kept within 0..1.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        /// <summary>The sprite's size, 0 without a sprite.</summary>
        public float preferredWidth => sprite == null ? 0f : sprite.rect.width;

        public float preferredHeight => sprite == null ? 0f : sprite.rect.height;

        /// <summary>Sizes the image to its sprite; layout does nothing here.</summary>
        public void SetNativeSize()
        {
        }
    }
}
