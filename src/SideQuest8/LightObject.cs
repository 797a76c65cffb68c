/*
 * Alarm light terminal switched by DarkMatterAlertCmd. It subscribes to the command when its data
 * is created and registers a handler on init; the handler sets Active or NonActive from cmd.On and
 * performs. Active turns the light to the alarm colour and pulses it, NonActive fades it out and
 * stops the pulse, and Broken fades it back in with the original colour. The colour and intensity
 * read from the Light on init serve as the defaults and as the pulse peak.
 */
using System.Collections;
using Transport;
using UnityEngine;
using KeyValueStorage;

namespace SideQuest8
{
    public class LightObject : Terminal
    {
        /// <summary>
        /// Цвет света
        /// </summary>
        [SerializeField]
        private Color m_Color = Color.red;
        /// <summary>
        /// Свет по умолчанию
        /// </summary>
        private Color m_DefaultColor;
        /// <summary>
        /// Светильник
        /// </summary>
        private Light m_Light;

        /// <summary>
        /// Интенсивность сигнальных бликов
        /// </summary>
        private float m_Intensity;

        /// <summary>
        /// Запущенные сигнальные блики
        /// </summary>
        private Coroutine m_SignalingRoutine;

        /// <summary>
        /// Fetches the Light on first use and caches it, so it works even when called before
        /// OnInit.
        /// </summary>
        public Light Light
        {
            get { return m_Light != null ? m_Light : (m_Light = GetComponent<Light>()); }
        }

        public override void CreateInitialData()
        {
            base.CreateInitialData();

            //Подписаться на нужную команду
            Subscribe(CustomMsgType.DarkMatterAlertCmd);
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            //Зарегестрировать обработчик для команды
            Identity.RegisterCommandHandler<DarkMatterAlertCmd>(ReceiveDarkMatterAlertCmd);


            // The defaults are captured before the state is applied, so they come from the Light
            // as configured, not from a value left by one of the effects.
            m_DefaultColor = Light.color;
            m_Intensity = Light.intensity;
            if (State == TerminalState.NonActive)
            {
                Light.enabled = false;
            }
            else if (State == TerminalState.Active)
            {
                Light.color = m_Color;
                m_SignalingRoutine = StartCoroutine(Signaling());
            }
        }

        /// <summary>
        /// Обработчик команды перевода терминала в состояние тревоги
        /// </summary>
        /// <param name="cmd">Команда</param>
        private void ReceiveDarkMatterAlertCmd(DarkMatterAlertCmd cmd)
        {
            AuthSetState(cmd.On ? TerminalState.Active : TerminalState.NonActive);


            AuthPerform();
        }

        protected override void VisualPerformBroken(UID sender)
        {
            base.VisualPerformBroken(sender);

            // Stops the pulse and any fade-out that is still running before the fade-in starts.
            StopAllCoroutines();

            StartCoroutine(DefaultLight());
        }

        protected override void VisualPerformActive(UID sender)
        {
            base.VisualPerformActive(sender);

            // StopAllCoroutines also cancels a fade-out in progress that would otherwise switch
            // the light off afterwards.
            StopAllCoroutines();
            Light.enabled = true;
            Light.color = m_Color;

            m_SignalingRoutine = StartCoroutine(Signaling());
        }

        /// <summary>
        /// Выключить свет
        /// </summary>
        /// <param name="sender"></param>
        protected override void VisualPerformNonActive(UID sender)
        {
            base.VisualPerformNonActive(sender);
            StartCoroutine(Disable());

            // Only the pulse is stopped here; the Disable fade started just above keeps running.
            if (m_SignalingRoutine != null)
            {
                StopCoroutine(m_SignalingRoutine);
            }
        }

        /// <summary>
        /// Сигнальные блики
        /// </summary>
        /// <returns></returns>
        private IEnumerator Signaling()
        {
            // Pulses until stopped, from m_Intensity down to 0 and back up in steps of 0.15 every
            // 0.04 s. For an intensity of 1.5 each half takes about 11 steps, roughly 0.44 s.
            while (true)
            {
                for (float i = m_Intensity; i >= 0; i -= 0.15f)
                {
                    Light.intensity = i;
                    yield return new WaitForSeconds(0.04f);
                }

                for (float i = 0; i <= m_Intensity; i += 0.15f)
                {
                    Light.intensity = i;
                    yield return new WaitForSeconds(0.04f);
                }
            }
        }

        /// <summary>
        /// Выключить свет с эффектом
        /// </summary>
        /// <returns></returns>
        private IEnumerator Disable()
        {
            // Fades from the current intensity in steps of 0.1 every 0.01 s and then disables the
            // light; an intensity of 1.0 takes about 11 steps.
            for (float i = Light.intensity; i >= 0; i -= 0.1f)
            {
                Light.intensity = i;
                yield return new WaitForSeconds(0.01f);
            }

            Light.enabled = false;
        }

        /// <summary>
        /// Светильник по умолчанию
        /// </summary>
        /// <returns></returns>
        private IEnumerator DefaultLight()
        {
            Light.enabled = true;
            Light.color = m_DefaultColor;
            for (float i = 0; i <= m_Intensity; i += 0.15f)
            {
                Light.intensity = i;
                yield return new WaitForSeconds(0.04f);
            }
        }
    }
}
