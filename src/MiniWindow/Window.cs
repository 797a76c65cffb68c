/*
 * A small popup that builds its own UI in Awake: a 160 by 55 rect with a background, a label, a
 * header line and a CanvasGroup. Each Update pins it to the screen point of a fixed world position
 * or of a followed transform, whichever was set last. Subclasses drive the open and close
 * animation by calling AnimationController, while StartClosing destroys the object at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiniWindow
{
    public class Window : MonoBehaviour
    {
        protected enum AnimState
        {
            None,
            Appearance,
            Disappearance
        }

        /// <summary>
        /// Write-only; it sets the description label, which exists only after Awake.
        /// </summary>
        public string text
        {
            set { m_DescriptionText.text = value; }
        }
        private Text m_DescriptionText;
        protected CanvasGroup m_CanvasGroup;
        protected bool m_TranslateToAnchorPosition;
        protected Vector3 m_AnchorWorldPosition;
        protected AnimState m_AnimStateWindow = AnimState.Appearance;
        protected bool m_IsMoveTransform;
        protected Transform m_MoveTransform;

        private float m_DurationOpenWindow = .2f;
        protected float m_CurrentDurationOpenWindow;
        private RectTransform m_RectTransform;

        protected virtual void Awake()
        {
            m_RectTransform = gameObject.AddComponent<RectTransform>();
            m_RectTransform.localScale = Vector3.one;
            m_RectTransform.sizeDelta = new Vector2(160, 55);

            Image imageBg = gameObject.AddComponent<Image>();
            imageBg.sprite = Resources.Load<Sprite>("Textures/Interface/popup_bg_48");

            m_DescriptionText = UITools.CreateLabel(m_RectTransform, new Rect(0, 0, 160, 100), "", 17);
            m_DescriptionText.font = Resources.Load<Font>("Fonts/Brandon_reg");
            m_DescriptionText.color = new Color(1, 1, 1, 1);

            Image imageLine = UITools.CreateImage(transform, new Rect(0, 29, 160, 5));
            imageLine.sprite = Resources.Load<Sprite>("Textures/Interface/popup_head");

            m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
            m_CanvasGroup.alpha = 1;
            transform.localScale = Vector2.one;
        }

        protected virtual void Update()
        {
            if (m_TranslateToAnchorPosition)
            {
                // Both modes use Camera.main, so a main camera must exist while the window is
                // being positioned.
                transform.position = Camera.main.WorldToScreenPoint(m_AnchorWorldPosition);
            }
            else if (m_IsMoveTransform)
            {
                transform.position = Camera.main.WorldToScreenPoint(m_MoveTransform.position);
            }
        }

        public void SetWorldPosition(Vector3 position)
        {
            // The two positioning modes exclude each other, since setting one clears the other's
            // flag.
            m_IsMoveTransform = false;
            m_TranslateToAnchorPosition = true;
            m_AnchorWorldPosition = position;
        }

        public void SetMoveTransform(Transform moveTrans)
        {
            m_IsMoveTransform = true;
            m_TranslateToAnchorPosition = false;
            m_MoveTransform = moveTrans;
        }

        protected void AnimationController()
        {
            switch (m_AnimStateWindow)
            {
                case AnimState.Appearance:
                    {
                        // Progress advances by delta time divided by 0.2 seconds. At 60 fps that
                        // is about 0.083 per call, so it passes 0.9 after 11 calls and snaps to 1.
                        m_CurrentDurationOpenWindow += Time.deltaTime / m_DurationOpenWindow;
                        if (m_CurrentDurationOpenWindow > .9f)
                        {
                            // Snapping to 1 and switching to None ends the opening at full scale
                            // and opacity.
                            m_CurrentDurationOpenWindow = 1;
                            m_AnimStateWindow = AnimState.None;
                        }
                        transform.localScale = new Vector2(m_CurrentDurationOpenWindow, m_CurrentDurationOpenWindow);
                        m_CanvasGroup.alpha = m_CurrentDurationOpenWindow;
                    }
                    break;
                case AnimState.Disappearance:
                    {
                        m_CurrentDurationOpenWindow += Time.deltaTime / m_DurationOpenWindow;
                        // Progress counts up while scale and alpha take its complement, so the
                        // window shrinks and fades, and passing 0.9 destroys it.
                        if (m_CurrentDurationOpenWindow > .9f)
                        {
                            m_CurrentDurationOpenWindow = 1;
                            Destroy(gameObject);
                        }
                        transform.localScale = new Vector2(1 - m_CurrentDurationOpenWindow, 1 - m_CurrentDurationOpenWindow);
                        m_CanvasGroup.alpha = 1 - m_CurrentDurationOpenWindow;
                    }
                    break;
            }
        }

        public void StartClosing()
        {
            // No animation: the object is destroyed right away, without passing through
            // Disappearance.
            Destroy(gameObject);
        }
    }
}
