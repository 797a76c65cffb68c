/*
 * Shows one player stat as a HUD bar with a number, easing the fill toward the stat's share of its
 * maximum. OnInit looks up the stat and its maximum, subscribes to changes and applies the current
 * value once. OnStatChanged computes the percent, picks colors, and raises thoughts and Danger
 * when the critical threshold is crossed. It also schedules one more refresh a second later, which
 * OnUpdate runs. OnUpdate also moves the bar's right anchor and a thin gradient strip that follows
 * it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class StatBarHUD : PlayerUIBehaviour
    {
        [SerializeField] private StatType m_Type;
        [SerializeField] private Image m_BarBackImg;
        [SerializeField] private Image m_BarFrontImg;
        [SerializeField] private RectTransform m_GradientRect;
        [SerializeField] private Text m_ValueText;
        private RectTransform m_BarFrontRect;
        private float m_Percent = 1f;
        private float m_CurrentPercent = 1f;
        private readonly Color m_CriticalColor = new Color(0.7372549f, 0.2509804f, 0.23921569f, 0.88235295f);
        private readonly Color m_DeathColor= new Color(0.5f, 0.5f, 0.5f, 0.8f);
        private Color m_DefaultBlackColor = Color.black;
        private Color m_DefaultWhiteColor = Color.white;
        private bool m_IsShining;
        private Stat m_Stat;
        private Stat m_StatMax;
        private float m_PostStatChangedUpdateTime;
        
        public StatType Type { get { return m_Type; } }
        private const float GradientWidth = 0.05f;

        /// <summary>
        /// Starts with an empty handler, so Invoke works with no subscribers. The arguments are the
        /// stat type and whether it is now critical.
        /// </summary>
        public event Action<StatType, bool> Danger = (a, b) => { };

        protected override void OnInit()
        {
            gameObject.SetActive(true);

            m_BarFrontRect = m_BarFrontImg.GetComponent<RectTransform>();
            ColorUtility.TryParseHtmlString("#303030FF", out m_DefaultBlackColor);

            m_Stat = Player.GetStat(Type);
            // The maximum is the stat whose type name is this type's name plus "Max"; Satiety
            // gives "SatietyMax".
            m_StatMax = Player.GetStat(Stat.Type(Type + "Max"));

            m_BarFrontImg.color = Player.GetColor(m_Stat.type);
            m_Stat.OnChange += OnStatChanged;

            OnStatChanged(m_Stat);
        }

        protected override void OnUninit()
        {
            if (m_Stat != null)
            {
                m_Stat.OnChange -= OnStatChanged;
            }
        }

        protected override void OnUpdate()
        {
            // Runs once, one second after the latest change. Each change pushes this time back,
            // and infinity disables it until the next change.
            if (m_PostStatChangedUpdateTime < Time.time)
            {
                OnStatChanged(m_Stat);
                m_PostStatChangedUpdateTime = float.PositiveInfinity;
            }

            // Each frame the shown percent moves by a fraction of 4 × deltaTime of the remaining
            // gap.
            m_CurrentPercent = Mathf.MoveTowards(m_CurrentPercent, m_Percent, Mathf.Abs(m_Percent - m_CurrentPercent) * Time.deltaTime * 4);

            m_BarFrontRect.anchorMax = new Vector2(m_CurrentPercent, 1.0f);

            m_GradientRect.anchorMin = new Vector2(m_CurrentPercent, 0f);
            // The strip spans 5% of the bar's width, starting at the edge of the fill.
            m_GradientRect.anchorMax = new Vector2(m_CurrentPercent + GradientWidth, 1f);
        }

        private void OnStatChanged(Stat stat)
        {
            // A value of 30 with a maximum of 120 gives 0.25. The text shows the value truncated
            // toward zero.
            m_Percent = stat.value / m_StatMax.value;
            m_ValueText.text = ((int)stat.value).ToString();

            // Thoughts fire only on entering the critical range, because m_IsShining still holds
            // the previous state here.
            if (!m_IsShining && m_Percent < CriticalStateScript.critical)
            {
                if (Type == StatType.Satiety)
                {
                    Player.MindSystem.Think("CriticalHunger");
                }
                else if (Type == StatType.Warm)
                {
                    Player.MindSystem.Think("CriticalCold");
                }
            }

            var prevShining = m_IsShining;
            m_IsShining = m_Percent < CriticalStateScript.critical;

            var statColor = Player.GetColor(Type);
            // The critical color replaces the stat color only when the player's color for this
            // stat is the default. The back image uses the chosen color at 20% opacity.
            if (m_IsShining && statColor == StatEffect.defaultColor)
            {
                m_BarFrontImg.color = m_CriticalColor;
                m_ValueText.color = m_CriticalColor;
                m_BarBackImg.color = new Color(m_CriticalColor.r, m_CriticalColor.g, m_CriticalColor.b, 0.2f);
            }
            else
            {
                m_BarFrontImg.color = statColor;
                m_ValueText.color = m_DefaultWhiteColor;
                m_BarBackImg.color = new Color(statColor.r, statColor.g, statColor.b, 0.2f);
            }

            // Danger fires only when the critical state flips.
            if (prevShining != m_IsShining)
            {
                Danger.Invoke(Type, m_IsShining);
            }

            m_PostStatChangedUpdateTime = Time.time + 1;
        }
    }
}
