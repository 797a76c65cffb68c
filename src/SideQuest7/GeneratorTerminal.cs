/*
 * Main generator switch. Activating it sends both gate terminals to NonActive, sends
 * GeneratorLightOnCmd to every phantom returned by the phantom trigger, raises the
 * S7GeneratorRestarted quest event and then moves itself to NonActive. Clients light the lights
 * with a flicker coroutine and switch the street lamps. PostDeserialize and
 * OnEnabledAndInitialized restore the lamps and lights from the stored state.
 */
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace SideQuest7
{
    /// <summary>
    /// Основной генератор
    /// </summary>
    public class GeneratorTerminal : Terminal
    {
        /// <summary>
        /// 1-я Терминал дверей
        /// </summary>
        [Header("This Terminal")]
        [SerializeField]
        private GateTerminal outerTerminal;

        /// <summary>
        /// 2-я Терминал дверей
        /// </summary>
        [SerializeField]
        private GateTerminal innerTerminal;

        /// <summary>
        /// Комплекс источников света
        /// </summary>
        [SerializeField]
        private Light[] lights;

        /// <summary>
        /// Фонари на улице
        /// </summary>
        [SerializeField]
        private StreetLamp[] streetLights;

        /// <summary>
        /// Триггер для взаимодействия с привидениями физикой
        /// </summary>
        [SerializeField]
        private PhantomTrigger phantomTrigger;

        /// <summary>
        /// NonActive, the state reached after a restart, shows a dedicated popup; every other state
        /// uses the base popup.
        /// </summary>
        public override string Popup
        {
            get
            {
                if (State == TerminalState.NonActive)
                {
                    return "Terminal:GeneratorTerminal";
                }

                return base.Popup;
            }
        }

        #region State

        protected override void AuthPerformActive(UID sender)
        {
            base.AuthPerformActive(sender);

            outerTerminal.SendSetStateCmd(TerminalState.NonActive);
            innerTerminal.SendSetStateCmd(TerminalState.NonActive);

            foreach (var phantom in phantomTrigger.GetPhantoms())
            {
                phantom.SendCommand(new GeneratorLightOnCmd());
            }

            //Рестарт генератора
            QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "S7GeneratorRestarted");


            // Active is only passed through. The terminal ends in NonActive and performs it, which
            // shows the GeneratorWorking bubble.
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }

        protected override void VisualPerformActive(UID sender)
        {
            base.VisualPerformActive(sender);

            LoopBubbles(new[] { "Dialog:Terminal:GeneratorRestarted" });

            // Unity cannot start a coroutine on an inactive GameObject, so the lights are lit only
            // when this object is active in the hierarchy.
            if (gameObject.activeInHierarchy)
            {
                SetLightsActive();
            }
        }

        protected override void VisualPerformNonActive(UID sender)
        {
            base.VisualPerformNonActive(sender);

            LoopBubbles(new[] { "Terminal:GeneratorWorking" });
        }

        #endregion

        /// <summary>
        /// Зажигание фонарей
        /// </summary>
        private void SetLightsActive()
        {
            foreach (var light in lights)
            {
                StartCoroutine(LightNormal(light, light.intensity));
            }

            // Each lamp receives the negation of its alwaysLighting flag. PostDeserialize sets
            // that flag on every lamp when the stored state is NonActive.
            foreach (var streetLight in streetLights)
            {
                streetLight.LightOn(!streetLight.alwaysLighting);
            }
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();

            // Marks every street lamp as always lighting when the loaded data shows the generator
            // has already reached NonActive.
            if (Data.State == TerminalState.NonActive)
            {
                foreach (var streetLight in streetLights)
                {
                    streetLight.alwaysLighting = true;
                }
            }
        }

        protected override void OnEnabledAndInitialized(bool hasAuthority)
        {
            base.OnEnabledAndInitialized(hasAuthority);

            // A generator already in NonActive relights everything; otherwise the interior lights
            // start disabled.
            if (Data.State == TerminalState.NonActive)
            {
                SetLightsActive();
            }
            else
            {
                foreach (var light in lights)
                {
                    light.enabled = false;
                }
            }
        }

        /// <summary>
        /// Подсветка переходит из неактивного состояния в активное
        /// </summary>
        /// <param name="light"></param>
        /// <param name="intensity"></param>
        /// <returns></returns>
        private IEnumerator LightNormal(Light light, float intensity)
        {
            // Flickering fade-in in steps of 0.15 up to the given intensity, 0.1 s per step. On
            // about half of the draws (50 of the 99 values Random.Range(1, 100) can return) the
            // light is blanked for 0.05 s. The last value set is the largest step not above the
            // target, for example 0.9 for an intensity of 1.0.
            light.enabled = true;
            for (float f = 0; f <= intensity; f += 0.15f)
            {
                light.intensity = f;
                yield return new WaitForSeconds(0.05f);
                if (UnityEngine.Random.Range(1, 100) >= 50)
                {
                    light.intensity = 0;
                }
                yield return new WaitForSeconds(0.05f);
                light.intensity = f;
            }
        }
    }
}
