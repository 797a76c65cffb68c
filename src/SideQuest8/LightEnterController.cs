/*
 * Scales a light with the day phase. Its intensity at Start is kept as the full value, and each
 * phase event sets half of it at dawn and dusk, the full value by day and zero at night.
 */
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest8
{
    /// <summary>
    /// Класс для контроля переключения света согласно фазе дня
    /// </summary>
    public class LightEnterController : NetBehaviourWithoutData
    {
        /// <summary>
        /// Компонент Светильника
        /// </summary>
        private Light m_Light;

        /// <summary>
        /// Исходная интенсивность Светильника.
        /// </summary>
        private float m_StandartIntensity;


        private void Awake()
        {
            m_Light = GetComponent<Light>();
        }

        /// <summary>
        /// Read in Start, after Awake has cached the Light.
        /// </summary>
        private void Start()
        {
            m_StandartIntensity = m_Light.intensity;
        }

        /// <summary>
        /// The subscription is made only here, which is why OnDestroy unsubscribes only when
        /// Initialized is set.
        /// </summary>
        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            Locator.DayNightControl.PhaseEvent += DayNightControl_PhaseEvent;
        }

        /// <summary>
        /// Изменить Свет согласно Фазе Дня/Ночи
        /// </summary>
        /// <param name="phase"></param>
        private void DayNightControl_PhaseEvent(DayPhase phase)
        {
            // With a starting intensity of 2, dawn and dusk give 1, day gives 2 and night gives 0.
            // Phases not listed leave the light unchanged.
            switch (phase)
            {
                case DayPhase.Dawn:
                    m_Light.intensity = m_StandartIntensity / 2;
                    break;
                case DayPhase.Day:
                    m_Light.intensity = m_StandartIntensity;
                    break;
                case DayPhase.Dusk:
                    m_Light.intensity = m_StandartIntensity / 2;
                    break;
                case DayPhase.Night:
                    m_Light.intensity = 0;
                    break;
            }
        }

        private void OnDestroy()
        {
            if (Initialized)
            {
                Locator.DayNightControl.PhaseEvent -= DayNightControl_PhaseEvent;
            }
        }
    }
}
