/*
 * Implements a generator switch as a two-state machine. Using it in PowerOff raises the quest
 * event, unlocks one door, forces a second door into Error and performs it, announces the restart
 * and plays the lever sound, then moves to PowerOn. Entering PowerOn on clients plays the startup
 * sound, flickers every listed light on, pulls the lever animation and starts the running loop.
 * UpdateVisualState reapplies that end result without the flicker. States are looked up by the
 * string Ids registered in StatesRegisterCreator.
 */
using Transport;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KeyValueStorage;

namespace SideQuest6
{
    /// <summary>
    /// Рубильник.
    /// </summary>
    public class Lever : NewTerminal
    {
       /// <summary>
       /// Источники света
       /// </summary>
       [SerializeField,Header("This")]
        private Light[] lights;

        /// <summary>
        /// Аудио источник звука
        /// </summary>
        [SerializeField]
        private GameObject audio1;
        /// <summary>
        /// Carries the looping GeneratorSmallWork sound, while audio1 plays the one-shot startup
        /// sound.
        /// </summary>
        [SerializeField]
        private GameObject audio2;

        /// <summary>
        /// Запираемая дверь
        /// </summary>
        [SerializeField]
        private Terminal terDoor;

        /// <summary>
        /// Second door: it is switched to Error and performed as soon as the power is restored,
        /// while terDoor is only set Active.
        /// </summary>
        [SerializeField]
        private Terminal terDoor2;

        #region states

        /// <summary>
        /// Состояние - выключено
        /// </summary>
        private class PowerOff : NewTerminalState<Lever>
        {
            public PowerOff(Lever terminal) : base(terminal)
            {
            }

            public override string Id => "PowerOff";

            /// <summary>
            /// Every effect of the switch happens here, and AuthSetState to PowerOn comes last,
            /// after the doors and notifications have been sent.
            /// </summary>
            public override void AuthPerformState(UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S6Power"));
                Terminal.terDoor.SendSetStateCmd(TerminalState.Active);
                Terminal.terDoor2.SendSetStateCmd(TerminalState.Error);
                Terminal.terDoor2.Perform(sender);
                Terminal.ShowPopupViaRpc("Dialog:Terminal:GeneratorRestarted");
                
                Terminal.Sound.CmdPlay("TerminalLever", 10.0f, true);
                Terminal.AuthSetState(Terminal.PowerOnState);
            }
        }

        /// <summary>
        /// Состояние - включено
        /// </summary>
        private class PowerOn : NewTerminalState<Lever>
        {
            public PowerOn(Lever terminal) : base(terminal)
            {
            }

            public override string Id => "PowerOn";

            public override void VisualPerformState(UID sender)
            {
                base.VisualPerformState(sender);
                Terminal.ShowPopupViaRpc("Dialog:Terminal:GeneratorRestarted");
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.Sound.LocalPlay(Terminal.audio1, "GeneratorSmallOn", 20.0f);
                foreach (var l in Terminal.lights)
                {
                    Terminal.StartCoroutine(Terminal.LightOn(l));
                }
                Terminal.GetComponent<Animator>().SetTrigger("Pull");
                Terminal.Sound.LocalLoop(Terminal.audio2, "GeneratorSmallWork", 20.0f);
            }

            /// <summary>
            /// Restores the PowerOn look without replaying the flicker coroutines or the startup
            /// sound; lights are simply enabled at their current intensity.
            /// </summary>
            public override void UpdateVisualState()
            {
                base.UpdateVisualState();

                Terminal.GetComponent<Animator>().SetTrigger("Pull");
                Terminal.Sound.LocalLoop(Terminal.audio2, "GeneratorSmallWork", 20.0f);
                foreach (var l in Terminal.lights)
                {
                    if (l.enabled == false)
                    {
                        l.enabled = true;
                    }
                }
            }
        }

        #endregion




        /// <summary>
        /// Builds new state objects on each access. The dictionary keys come from each state's Id,
        /// which must match the strings passed to GetStateById below.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var powerOn = new PowerOn(this);
                var powerOff = new PowerOff(this);

                return new Dictionary<string, INewTerminalState>()
                {
                    {powerOff.Id, powerOff},
                    {powerOn.Id, powerOn},
                };
            }
        }

        /// <summary>
        /// Состояние - выключено
        /// </summary>
        public INewTerminalState PowerOffState => GetStateById("PowerOff");

        /// <summary>
        /// Состояние - включено
        /// </summary>
        public INewTerminalState PowerOnState => GetStateById("PowerOn");


       
        /// <summary>
        /// Эффект - включение света
        /// </summary>
        /// <param name="light">Источник света</param>
        /// <returns></returns>
        private IEnumerator LightOn(Light light)
        {
            // Fades a light in with flicker. The target is its current intensity, raised in steps
            // of 0.15 every 0.1 s. After each step, on about 90 of the 99 values Random.Range(1,
            // 100) can return, the light blinks to 0 for 0.05 s before the step value comes back.
            // For max 1.0 the loop runs through 0.15 to about 1.05, roughly seven steps, and then
            // the intensity is set back to max.
            light.enabled = true;
            var max = light.intensity;
            light.intensity = 0;
            while (light.intensity <= max)
            {
                light.intensity += 0.15f;
                var val = light.intensity;
                yield return new WaitForSeconds(0.05f);
                if (Random.Range(1, 100) <= 90)
                {
                    light.intensity = 0;
                }

                yield return new WaitForSeconds(0.05f);
                light.intensity = val;
            }

            light.intensity = max;
        }
    }
}
