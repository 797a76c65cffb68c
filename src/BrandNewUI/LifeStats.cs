/*
 * Drives the health, satiety and warmth bars and reacts when any of them reports danger. OnInit
 * initializes each bar with the player's context and subscribes to its Danger event. Each report
 * sets a camera vignette and records that bar's state. While at least one bar is in danger, the
 * screen eases toward grayscale and a heartbeat ambient plays, and both reverse once none is. The
 * fade runs as a coroutine on a lazily created JobMaker, which OnDestroy removes.
 */
using System.Collections;
using System.Collections.Generic;
using Colorful;
using UnityEngine;

namespace BrandNewUI {
    public class LifeStats : PlayerUIBehaviour {
        [SerializeField]
        private StatBarHUD m_HealthBar;
        [SerializeField]
        private StatBarHUD m_SatietyBar;
        [SerializeField]
        private StatBarHUD m_WarmBar;

        [SerializeField]
        private float m_Divisor = 3f;
        [SerializeField]
        private float m_MaxGray = 0.8f;

        [SerializeField]
        private float m_GrayScaleAmount;

        /// <summary>
        /// Holds the last danger state reported by each bar type. A bar that has never reported has
        /// no entry and counts as safe.
        /// </summary>
        private Dictionary<StatType, bool> m_Bars = new Dictionary<StatType, bool>();

        private Grayscale m_Grayscale;

        /// <summary>
        /// True while the gray-and-heartbeat effect is on, so repeated danger reports don't restart
        /// it.
        /// </summary>
        private bool m_IsAnimating;

        private JobMaker m_JobMaker;
        private JobMaker JobMaker
        {
            get
            {
                return m_JobMaker ?? (m_JobMaker = JobMaker.CreateJobMakerWithOwner("LifeStats"));
            }
        }

        /// <summary>
        /// Starts hidden, and OnInit shows it once the bars are initialized.
        /// </summary>
        void Awake() {
            gameObject.SetActive(false);
        }

        protected override void OnInit() {
            m_Grayscale = CameraMovement.instance.GetComponent<Grayscale>();
            m_HealthBar.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_SatietyBar.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_WarmBar.Init(Player, MappingController, Locator, PlayerUIRoot);
            gameObject.SetActive(true);
            m_HealthBar.Danger += TryPlayDangerVisualAndAudio;
            m_SatietyBar.Danger += TryPlayDangerVisualAndAudio;
            m_WarmBar.Danger += TryPlayDangerVisualAndAudio;
        }

        protected override void OnUninit() {
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            if (m_JobMaker != null)
            {
                Destroy(m_JobMaker.gameObject);
            }
        }

        protected override void OnUpdate() { }

        void TryPlayDangerVisualAndAudio(StatType type, bool value) {
            switch (type)
            {
                case StatType.Satiety:
                case StatType.Warm:
                    // Satiety and warmth share one vignette flag, so a safe report from either
                    // clears it even if the other is still in danger.
                    CameraMovement.instance.StatBarVignetteActive = value;
                    break;
                case StatType.Health:
                    CameraMovement.instance.GlobalVignetteActive = value;
                    break;
            }
                
            m_Bars[type] = value;
            // ContainsValue(true) means any bar is currently in danger.
            if (m_Bars.ContainsValue(true))
            {
                if (!m_IsAnimating)
                {
                    m_IsAnimating = true;
                    // Stops a fade that is still running, so two coroutines never write the
                    // grayscale amount at once.
                    JobMaker.StopAllCoroutines();
                    JobMaker.StartCoroutine(ChangeGrayscale(true));
                    BackgroundSound.instance.PlayAmbient("Heartbeat", true, 1.5f);
                }
            }
            else
            {
                if (m_IsAnimating)
                {
                    m_IsAnimating = false;
                    JobMaker.StopAllCoroutines();
                    JobMaker.StartCoroutine(ChangeGrayscale(false));
                    BackgroundSound.instance.StopAmbient("Heartbeat", true, 1.5f);
                }
            }
        }

        private IEnumerator ChangeGrayscale(bool toGray)
        {
            float time = 0;
            // The fade starts from the current amount, so a reversed fade continues from wherever
            // the previous one stopped.
            var curGray = m_Grayscale.Amount;
            while (time < 1)
            {
                // time reaches 1 after m_Divisor seconds. With the default of 3, the fade lasts
                // about three seconds.
                time += Time.deltaTime / m_Divisor;
                m_Grayscale.Amount = Mathf.Lerp(curGray, toGray ? m_MaxGray : 0f, time);
                yield return null;
            }
        }
    }
}
