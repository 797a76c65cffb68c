// Stand-in for Unity's UI: ScrollRect, a scroll view over its content (UnityEngine.UI). Moving the content is layout
// and does nothing here; the normalized position is kept, and while the view is enabled its vertical scrollbar
// follows it both ways.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        // The content starts at its top-left corner.
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        private Scrollbar m_VerticalScrollbar;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool vertical { get; set; } = true;

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set
            {
                if (m_VerticalScrollbar != null)
                    m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (isActiveAndEnabled)
                    LinkVerticalScrollbar();
            }
        }

        // The scrollbar takes the position, then moves it when its own value changes.
        private void LinkVerticalScrollbar()
        {
            if (m_VerticalScrollbar == null)
                return;
            m_VerticalScrollbar.value = m_NormalizedPosition.y;
            m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
        }

        public float horizontalNormalizedPosition
        {
            get => m_NormalizedPosition.x;
            set => m_NormalizedPosition.x = value;
        }

        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set
            {
                m_NormalizedPosition.y = value;
                if (m_VerticalScrollbar != null)
                    m_VerticalScrollbar.value = value;
            }
        }

        private void SetVerticalNormalizedPosition(float value) => verticalNormalizedPosition = value;

        protected override void OnEnable()
        {
            base.OnEnable();
            LinkVerticalScrollbar();
        }

        protected override void OnDisable()
        {
            if (m_VerticalScrollbar != null)
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            base.OnDisable();
        }

        /// <summary>Scrolls the content by the wheel; layout does nothing here.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
        }
    }
}
