/*
 * Keeps a CustomSelectableRoot's current selection visible inside a vertical ScrollRect and fades
 * the vertical scrollbar once the view stops moving. Each frame after the root initializes, it
 * updates the fade, records the current selectable if it is a direct child of the content, and
 * nudges verticalNormalizedPosition until that item is in the viewport. ScrollBySelf mode does
 * this for non-keyboard input; ScrollFromOutside mode does it only after
 * ScrollToCurrentSelectable, until the item is in view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    /// <summary>
    /// Скролл VerticalScrollbar к последнему селекту
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollToSelection : MonoBehaviour
    {
        private enum ScrollType
        {
            ScrollFromOutside, //прокрутка будет по вызову метода ScrollToCurrentSelectable()
            ScrollBySelf
        }

        /// <summary>
        /// Set by ScrollToCurrentSelectable and cleared by UpdateVerical once no scrolling is
        /// needed; it is read only in ScrollFromOutside mode.
        /// </summary>
        private bool m_NeedScroll;

        public const float SCROLL_SPEED = 5f;
        private const float SCROLL_HIDE_TRESHOLD = 0.5f;

        private float m_LastScrollPosition;
        private float m_UnusedScrollTime;
        private bool m_Faded;
        private ScrollRect m_ScrollRect;
        private RectTransform m_RectTransform;

        private RectTransform m_LastSelectionRectTransform;
        private GameObject m_LastSelectedGameObject;
        /// <summary>
        /// Scales the selection height used as the margin around its anchored position: at 0.5 a
        /// 100-unit item counts as spanning 50 above and 50 below.
        /// </summary>
        [SerializeField] private float m_ScrollCoef = 0.5f;

        private bool Faded
        {
            get { return m_Faded; }
            set
            {
                m_Faded = value;
                // Fades the scrollbar graphic over 0.3 seconds, ignoring time scale, down to zero
                // when faded and back to full otherwise.
                ScrollRect.verticalScrollbar.targetGraphic.CrossFadeAlpha(m_Faded ? 0f : 1f, 0.3f, true);
            }
        }
        [SerializeField] private ScrollType m_Type = ScrollType.ScrollBySelf;
        [SerializeField] private CustomSelectableRoot m_TargetRoot;

        public ScrollRect ScrollRect
        {
            get { return m_ScrollRect == null ? (m_ScrollRect = GetComponent<ScrollRect>()) : m_ScrollRect; }
        }

        private RectTransform RectTransform
        {
            get
            {
                return m_RectTransform == null
                    ? (m_RectTransform = GetComponent<RectTransform>())
                    : m_RectTransform;
            }
        }

        void OnEnable()
        {
            // Falls back to the nearest root among the parents when none is assigned in the
            // inspector.
            if (m_TargetRoot == null)
                m_TargetRoot = gameObject.GetComponentInParent<CustomSelectableRoot>();
        }

        void Update()
        {
            if (m_TargetRoot == null || !m_TargetRoot.Initialized)
                return;

            UpdateScrollBarVision();

            if (m_Type == ScrollType.ScrollFromOutside)
            {
                if (!m_NeedScroll)
                    return;
            }
            else
            {
                if (m_TargetRoot.MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
                    return;
            }

            UpdateObject();
            UpdateVerical();
        }

        void UpdateScrollBarVision()
        {
            // Idle time grows while the position stays put and resets on any change, so after 0.5
            // seconds without movement the scrollbar fades and the first movement brings it back.
            if (ScrollRect.verticalNormalizedPosition == m_LastScrollPosition) //прошлое положения и текущее равны
            {
                m_UnusedScrollTime += Time.deltaTime;
            }
            else
            {
                m_UnusedScrollTime = 0f;
            }

            if (m_UnusedScrollTime >= SCROLL_HIDE_TRESHOLD && !Faded)
            {
                Faded = true;
            }
            else if (m_UnusedScrollTime < SCROLL_HIDE_TRESHOLD && Faded)
            {
                Faded = false;
            }

            m_LastScrollPosition = ScrollRect.verticalNormalizedPosition;
        }

        void UpdateObject()
        {
            if (m_TargetRoot == null)
                return;

            CustomSelectable selectableComponent = m_TargetRoot.CurrentSelectable;
            if (selectableComponent == null)
                return;

            var currentGameObject = selectableComponent.gameObject;
            //проверка на уже выбранный объект
            if (currentGameObject == null || currentGameObject == m_LastSelectedGameObject)
                return;

            //поиск его RectTransform
            RectTransform selectedTransform = currentGameObject.GetComponent<RectTransform>();
            //проверка на то, что выбранный объект находится в контейнере скролла
            if (selectedTransform == null || selectedTransform.parent != ScrollRect.content)
                return;

            // Only a new selection that is a direct child of the content replaces the tracked
            // item; any other selection leaves the previous target in place.
            m_LastSelectedGameObject = currentGameObject;
            m_LastSelectionRectTransform = selectedTransform;
        }

        void UpdateVerical()
        {
            if (!ScrollRect.vertical || m_LastSelectionRectTransform == null)
                return;

            float contentHeight = ScrollRect.content.rect.height,
                scrollRectHeight = RectTransform.rect.height,
                selectionHeight = m_LastSelectionRectTransform.rect.height * m_ScrollCoef;
            float localSelectionPos = m_LastSelectionRectTransform.anchoredPosition.y;
            float selectionUp = localSelectionPos + selectionHeight;
            float selectionBottom = localSelectionPos - selectionHeight;
            // Gives the viewport's bottom edge in content-local coordinates. With content 1000
            // high, a 400 viewport and the view at the top (normalized 1), it is -400, so -400..0
            // is visible; at normalized 0 the range is -1000..-600.
            float localContentPos = (contentHeight - scrollRectHeight) * ScrollRect.verticalNormalizedPosition - contentHeight;
            float contentUp = localContentPos + scrollRectHeight;
            //contentBottom - это localContentPos

            if (selectionUp > contentUp && ScrollRect.verticalNormalizedPosition <= .99f)
            {
                // The step scales with the scrollbar size: at size 0.4 and 60 fps each frame moves
                // about 0.033. The 0.99 and 0.01 limits stop it at the ends.
                ScrollRect.verticalNormalizedPosition += Time.unscaledDeltaTime * SCROLL_SPEED * ScrollRect.verticalScrollbar.size;
            }
            else if (selectionBottom < localContentPos && ScrollRect.verticalNormalizedPosition >= .01f)
            {
                ScrollRect.verticalNormalizedPosition -= Time.unscaledDeltaTime * SCROLL_SPEED * ScrollRect.verticalScrollbar.size;
            }
            else
            {
                // Clearing the flag once the item is in view ends a ScrollFromOutside request.
                m_NeedScroll = false;
                return;
            }
        }

        public void ScrollToCurrentSelectable()
        {
            m_NeedScroll = true;
        }
    }
}
