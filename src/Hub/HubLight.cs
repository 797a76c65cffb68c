/*
 * Shows a terminal state with a Light component: Active fades in the captured color, NonActive
 * fades in red, Broken fades out and Error pulses red without end. The lazy Light property finds
 * or adds the component once and records its color and intensity, which every transition then uses
 * as its target. A perform runs its transition as a coroutine after stopping the previous one.
 * After init, serialize and deserialize the state is applied at once instead, except Error, which
 * still starts the alarm coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Hub
{
    public class HubLight : Terminal
    {
        /// <summary>
        /// Color used for Active. The first access to the Light property overwrites it with the
        /// light's own color, so the Inspector value does not survive.
        /// </summary>
        [SerializeField] Color normalColor;

        /// <summary>
        /// Target intensity for fade-ins and the instant states. It is zero until the Light
        /// property first runs and records the light's intensity.
        /// </summary>
        private float m_Intensity;

        private Light m_Light;

        /// <summary>
        /// Looks for a Light on this object and adds a point light if there is none. It then
        /// disables the light and records its color and intensity, and each state branch turns the
        /// light back on.
        /// </summary>
        private Light Light
        {
            get
            {
                if (this.m_Light == null)
                {
                    this.m_Light = base.GetComponent<Light>();
                    if (this.m_Light == null)
                    {
                        this.m_Light = base.gameObject.AddComponent<Light>();
                        m_Light.type = LightType.Point;
                    }
                    
                    this.m_Light.enabled = false;

                    normalColor = m_Light.color;
                    m_Intensity = m_Light.intensity;
                }

                return this.m_Light;
            }
        }

        protected override void PostSerialize()
        {
            base.PostSerialize();
            SetActualVisualStateInstantly(State);
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();
            SetActualVisualStateInstantly(State);
        }

        private void SetActualVisualStateInstantly(TerminalState state)
        {
            switch (State)
            {
                case TerminalState.Active:
                    Light.enabled = true;
                    Light.intensity = m_Intensity;
                    Light.color = normalColor;
                    break;
                case TerminalState.NonActive:
                    Light.enabled = true;
                    Light.intensity = m_Intensity;
                    Light.color = Color.red;
                    break;
                // Broken keeps the light enabled but at zero intensity and leaves its color as it
                // was.
                case TerminalState.Broken:
                    Light.enabled = true;
                    Light.intensity = 0;
                    break;
                case TerminalState.Error:
                    Light.enabled = true;
                    // The running transition is stopped first, because two coroutines writing
                    // intensity at once would fight over the value.
                    StopAllCoroutines();
                    StartCoroutine(IAlarmOn());
                    break;
            }
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            SetActualVisualStateInstantly(State);
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);

            StopAllCoroutines();
            StartCoroutine(LightOn(normalColor));
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            StopAllCoroutines();
            StartCoroutine(LightOn(Color.red));
        }

        protected override void VisualPerformBroken(KeyValueStorage.UID sender)
        {
            base.VisualPerformBroken(sender);

            StopAllCoroutines();
            StartCoroutine(LightOff());
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);

            StopAllCoroutines();
            StartCoroutine(IAlarmOn());
        }

        private IEnumerator LightOn(Color color)
        {
            Light.enabled = true;
            Light.color = color;
            // Raises intensity by 0.1 per step, and each step takes 0.1 s. Range(0, 100) yields 0
            // to 99, so in 91 of 100 steps the light blanks to zero for the first half of the
            // step, which gives a flicker. With m_Intensity 1 this is about ten steps, roughly one
            // second.
            for (float t = 0f; t <= m_Intensity; t += 0.1f)
            {
                Light.intensity = t;
                yield return new WaitForSeconds(0.05f);
                if (UnityEngine.Random.Range(0, 100) <= 90)
                {
                    Light.intensity = 0f;
                }
                yield return new WaitForSeconds(0.05f);
                Light.intensity = t;
            }
            yield return null;
            yield break;
        }

        private IEnumerator LightOff()
        {
            float intensity = Light.intensity;
            // Counts down from the current intensity, with an 86 in 100 chance of blanking in each
            // step. The last value set is the last t that is not below zero; starting from 1.05,
            // for example, it stops near 0.05.
            for (float t = intensity; t >= 0f; t -= 0.1f)
            {
                Light.intensity = t;
                yield return new WaitForSeconds(0.05f);
                if (UnityEngine.Random.Range(0, 100) <= 85)
                {
                    Light.intensity = 0f;
                }
                yield return new WaitForSeconds(0.05f);
                Light.intensity = t;
            }
            yield return null;
            yield break;
        }

        /// <summary>
        /// The nested yields run the fade-out and then the red fade-in in sequence. After that it
        /// ramps forever between the reached intensity and zero in steps of 0.1 every 0.05 s. It
        /// ends only when a later state change calls StopAllCoroutines.
        /// </summary>
        private IEnumerator IAlarmOn()
        {
            yield return LightOff();
            yield return LightOn(Color.red);
            float fintensity = Light.intensity;
            while (true)
            {
                for (float t = fintensity; t >= 0f; t -= 0.1f)
                {

                    Light.intensity = t;
                    yield return new WaitForSeconds(0.05f);
                }
                // One fixed-update wait sits between the downward ramp and the upward ramp.
                yield return new WaitForFixedUpdate();

                for (float t = 0; t <= fintensity; t += 0.1f)
                {
                    Light.intensity = t;
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }
        private IEnumerator IAlarmOff()
        {
            yield return LightOff();
            yield return LightOn(normalColor);
        }
    }
}
