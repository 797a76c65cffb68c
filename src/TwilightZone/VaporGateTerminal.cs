/*
 * Gate terminal that waits on quest progress before opening two doors. While the state is Error,
 * CheckState polls once a second and, on the authority instance, switches to Active once
 * TwilightZone task M3Purpose6 is completed. Performing in Active opens both doors and moves to
 * NonActive. The Active and NonActive visuals flicker the lights up to full.
 */
using System.Collections;
using UnityEngine;

namespace TwilightZone
{
    public class VaporGateTerminal : Terminal
    {
        [SerializeField][Header("This")]
        private Door gate1;
        [SerializeField] private Door gate2;
        [SerializeField] private Light[] lights;

        private void OnEnable()
        {
            // Started again on each enable; the loop ends as soon as the state leaves Error, and
            // later state changes do not restart it.
            StartCoroutine(CheckState());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator CheckState()
        {
            while (State == TerminalState.Error)
            {
                // Instances without authority keep polling but never change the state.
                if (HasAuthority && QuestSystem.GetInstance().IsTaskCompleted("TwilightZone", "M3Purpose6"))
                {
                    AuthSetState(TerminalState.Active);
                }

                yield return new WaitForSeconds(1f);
            }
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            gate1.SendSetStateCmd(TerminalState.Error);
            gate1.Perform(sender);
            gate2.SendSetStateCmd(TerminalState.Error);
            gate2.Perform(sender);

            // Ends in NonActive and performs again, so the opened-gate bubble and light flicker
            // follow.
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            
            foreach (var light in lights)
            {
                StartCoroutine(LightOn(light));
            }
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubble("Dialog:M3MilitaryTown:GateTerminal_GateOpened", -1f);
            foreach (var light in lights)
            {
                StartCoroutine(LightOn(light));
            }
        }
        
        /// <summary>
        /// Each step adds 0.15 and waits 0.05 s, then blanks the light when Random.Range(1, 100) is
        /// 90 or less (90 of the 99 values), waits again and restores the step value. The loop ends
        /// once the intensity exceeds the stored value, and the last line snaps it back exactly.
        /// E.g. a stored value of 0.4 gives 0.15, 0.30 and 0.45, then ends at 0.4.
        /// </summary>
        IEnumerator LightOn(Light light)
        {
            light.enabled = true;
            var intensity = light.intensity;
            light.intensity = 0;
            while (light.intensity <= intensity)
            {
                light.intensity += 0.15f;
                var precise = light.intensity;

                yield return new WaitForSeconds(0.05f);
                    
                if (Random.Range(1, 100) <= 90)
                {
                    light.intensity = 0;
                }

                yield return new WaitForSeconds(0.05f);
                    
                light.intensity = precise;
            }

            light.intensity = intensity;
        }
    }
}
