/*
 * Master terminal of a room: it sets the light colours and generator sound from the synced state
 * and drives a list of child terminals. Activating it on the authority switches the controller to
 * NonActive and sends each child to Active. Its error path sends each child to Error and performs
 * it. Deactivate, called from Collapse, pushes the controller into Error. On each peer this stops
 * the megaphone, turns off the generator, fades the lights to the emergency colour and sounds an
 * alarm for ten seconds.
 */
using System.Collections;
using UnityEngine;

namespace SideQuest1
{
    public class TerminalController : Terminal
    {
        [SerializeField]
        [Header("THIS TERMINAL")]
        [Space( 10f)]
        private Terminal[] m_Terminals;
        [SerializeField]
        private Light[] m_Lights;
        
        [Header("Light")]
        [SerializeField]
        private Color m_EmergencyLight = new Color(1, 0.11764706f, 0);
        [SerializeField]
        private Color m_NormalLight = new Color( 0.68235296f, 0.8862745f, 1);
        
        [Header("Audio")]
        [SerializeField]
        private GameObject m_GeneratorSound;
        [SerializeField]
        private AudioSource m_Megaphone;

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            RefreshState();
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();
            RefreshState();
        }

        /// <summary>
        /// Applies the colour at once on init and after each sync, so a joining peer matches the
        /// current state without the animated transitions. Active and Error both use the emergency
        /// colour; only NonActive uses the normal colour and the generator loop.
        /// </summary>
        private void RefreshState()
        {
            switch (Data.State)
            {
                case TerminalState.Active:
                    SetLightsColor(false);
                    break;
                case TerminalState.Error:
                    SetLightsColor(false);
                    break;
                case TerminalState.NonActive:
                    SetLightsColor(true);
                    Sound.LocalLoop(m_GeneratorSound, "GeneratorSmallWork");
                    break;
            }
        }

        private void SetLightsColor(bool normal)
        {
            for (int i = 0; i < m_Lights.Length; i++)
            {
                if (normal)
                    m_Lights[i].color = m_NormalLight;
                else
                    m_Lights[i].color = m_EmergencyLight;
            }
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            // The controller goes to NonActive, which RefreshState treats as the lit, powered
            // state, while the children become Active.
            AuthSetState(TerminalState.NonActive);
            foreach (var terminal in m_Terminals)
            {
                terminal.SendSetStateCmd(TerminalState.Active);
            }
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            ActiveteLightsAngGenerator();
        }

        protected override void AuthPerformError(KeyValueStorage.UID sender)
        {
            base.AuthPerformError(sender);
            foreach (var terminal in m_Terminals)
            {
                terminal.SendSetStateCmd(TerminalState.Error);
                terminal.Perform(sender);
            }
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            LoopBubbles(m_Error);
            m_Megaphone.Stop();
            Sound.LocalStop(m_GeneratorSound);
	        Sound.LocalPlay(m_GeneratorSound, "GeneratorOff", 40f);
            foreach (var light in m_Lights)
            {
                StartCoroutine(LightEmergency(light, light.intensity));
            }
            StartCoroutine(Signaling());
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            ActiveteLightsAngGenerator();
            LoopBubbles(dmz);
        }

        private void ActiveteLightsAngGenerator()
        {
            foreach (var light in m_Lights)
            {
                StartCoroutine(LightNormal(light, light.intensity));
            }
            StartCoroutine(GeneratorOn());
        }
        
        /// <summary>
        /// Sends an Error state command for this controller, then performs with the given sender.
        /// </summary>
        public void Deactivate(KeyValueStorage.UID sender)
        {
            SendSetStateCmd(TerminalState.Error);
            Perform(sender);
        }
        private IEnumerator LightNormal(Light p_Light, float p_Intensity)
        {
            p_Light.color = m_NormalLight;
            // Ramps from 0 up to the starting intensity in 0.15 steps of 0.1 seconds each; an
            // intensity of 1.5 takes about 11 steps, roughly 1.1 seconds. Each step blinks off for
            // 0.05 seconds when Random.Range(1, 100) returns 50 or more, which is 50 of its 99
            // possible integer values.
            for (float f = 0; f <= p_Intensity; f += 0.15f)
            {
                p_Light.intensity = f;
                yield return new WaitForSeconds(0.05f);
				if (Random.Range(1, 100) >= 50f)
					p_Light.intensity = 0;
				yield return new WaitForSeconds(0.05f);
				p_Light.intensity = f;
			}
        }

        private IEnumerator LightEmergency(Light p_Light, float p_Intensity)
        {
            // Fades to 0 in steps of 0.2, swaps to the emergency colour while dark, then climbs
            // back to the captured intensity; each step waits 0.05 seconds.
            for (float f = p_Intensity; f >= 0; f -= 0.2f)
            {
                p_Light.intensity = f;
                yield return new WaitForSeconds(0.05f);
            }
            p_Light.color = m_EmergencyLight;
            for (float f = 0; f <= p_Intensity; f += 0.2f)
            {
                p_Light.intensity = f;
                yield return new WaitForSeconds(0.05f);
            }
        }

        private IEnumerator GeneratorOn()
        {
	        Sound.LocalPlay(m_GeneratorSound, "GeneratorSmallOn");
            yield return new WaitForSeconds(3.3f);
	        Sound.LocalLoop(m_GeneratorSound, "GeneratorSmallWork");
        }
        /// <summary>
        /// Unlike the local generator calls, the alarm uses the Cmd variants; it loops for ten
        /// seconds and is then stopped.
        /// </summary>
        private IEnumerator Signaling()
        {
	        Sound.CmdLoop("signaling", 50);
            yield return new WaitForSeconds(10);
	        Sound.CmdStop();
        }
    }
}
