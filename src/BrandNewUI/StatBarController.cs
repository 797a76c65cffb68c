/*
 * Runs a stat bar made of a main bar and an allocated bar over a shared background; the bar fades
 * out and destroys itself when left untouched. Init picks the main color and builds both
 * SingleBarControl objects. It must run before the first Update, which uses them and the canvas
 * group. SetProgress and AllocateProgress store values and call UpdateBar, which restores full
 * opacity and restarts the destroy countdown. Update draws both bars, fades the canvas group, and
 * destroys the object when progress hits zero (except for stamina) or the countdown runs out.
 */
using UnityEngine;

namespace BrandNewUI
{
    public class StatBarController : MonoBehaviour
    {
        [SerializeField] private RectTransform m_BgRect;
        [SerializeField] private RectTransform m_MainBarRect;
        [SerializeField] private RectTransform m_AllocateBarRect;

        private RectTransform m_Rect;
        private CanvasGroup m_CanvasGroup;
        private StatBarType m_Type;
        private float m_AllocatedProgress;
        private float m_TimeToDestroy;
        private const float MaxTimeToDestroy = 5f;
        private const float TimeToHideBar = 2.5f;
        private const float FlashingSpeed = 5f;

        private SingleBarControl m_MainBar;
        private SingleBarControl m_AllocateBar;

        public RectTransform Rect
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        private float m_ActualProgress = 1f;
        private bool m_Hided = true;

        /// <summary>
        /// Actual progress minus the allocated part. Actual 0.8 with 0.3 allocated puts the main
        /// bar at 0.5 while the allocated bar stays at 0.8.
        /// </summary>
        private float Progress
        {
            get { return m_ActualProgress - m_AllocatedProgress; }
        }

        public bool AutoDestroy { get; set; }

        /// <summary>
        /// Unknown types log an error and keep a black main bar; the allocated bar is always red.
        /// Returns the StatBarController found on this object with AutoDestroy switched on.
        /// </summary>
        public StatBarController Init(StatBarType type)
        {
            var mainBarPrimeColor = Color.black;

            switch (type)
            {
                case StatBarType.HealthBar:
                    mainBarPrimeColor = ColorSystem.RedColor;
                    break;
                case StatBarType.StaminaBar:
                    mainBarPrimeColor = ColorSystem.WhiteColor;
                    break;
                case StatBarType.CampfireBar:
                    mainBarPrimeColor = ColorSystem.OrangeColor;
                    break;
                default:
                    Debug.LogError(
                        string.Format("Unknown StatBarType in Create() [type:{0}]", type)
                    );
                    break;
            }

            var statBar = GetComponent<StatBarController>();

            statBar.AutoDestroy = true;
            statBar.m_CanvasGroup = GetComponent<CanvasGroup>();
            statBar.m_MainBar = new SingleBarControl(statBar.m_MainBarRect, statBar.m_BgRect, mainBarPrimeColor);
            statBar.m_AllocateBar = new SingleBarControl(statBar.m_AllocateBarRect, statBar.m_BgRect, ColorSystem.RedColor);
            statBar.m_Type = type;
            statBar.m_TimeToDestroy = MaxTimeToDestroy;

            return statBar;
        }

        private void Update()
        {
            m_MainBar.Update(Progress, FlashingSpeed, false);
            // The allocated bar eases only while the bar is visible; while hidden it jumps
            // straight to its value.
            m_AllocateBar.Update(m_ActualProgress, FlashingSpeed, !m_Hided);

            // Only an exact zero counts. Stamina bars stay alive when empty.
            if (Progress == 0f && m_Type != StatBarType.StaminaBar)
            {
                Destroy(gameObject);
            }

            if (m_CanvasGroup.alpha > 0f && AutoDestroy)
            {
                // At 2.5 seconds per full fade, an untouched bar is invisible after 2.5 seconds.
                // It is destroyed once the 5 second countdown drops below zero.
                m_CanvasGroup.alpha -= Time.deltaTime / TimeToHideBar;
            }
            m_Hided = m_CanvasGroup.alpha <= 0f;

            // With AutoDestroy off the countdown freezes, but a countdown already below zero still
            // destroys the bar.
            if (m_TimeToDestroy >= 0f)
            {
                if (AutoDestroy)
                {
                    m_TimeToDestroy -= Time.deltaTime;
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void SetProgress(float newBarProgress)
        {
            // A new value clears any allocation.
            m_AllocatedProgress = 0f;
            m_ActualProgress = newBarProgress;

            UpdateBar();
        }

        public void AllocateProgress(float value)
        {
            m_AllocatedProgress = value;
            UpdateBar();
        }

        public void UpdateBar()
        {
            m_CanvasGroup.alpha = 1f;
            m_TimeToDestroy = MaxTimeToDestroy;
        }

        public void StartFlashMainBar(Color color)
        {
            m_MainBar.StartFlashing(color);
        }

        public void StartFlashAllocateBar(Color color)
        {
            m_AllocateBar.StartFlashing(color);
        }

        public void StopFlashMainBar()
        {
            m_MainBar.StopFlashing();
        }

        public void StopFlashAllocateBar()
        {
            m_AllocateBar.StopFlashing();
        }
    }
}
