/*
 * Radio station terminal powered by a generator. From NonActive it needs the KeyCardVapor3C quest
 * item and a generator consumed through TerminalUtility; it then goes Active and performs. The
 * Active authority step reports the quest event, posts a chat line and reveals the map around the
 * terminal. UpdateState restores the slot, lights, sounds and particles from Data.State on init
 * and after each deserialization. The Active visual runs HydraOn instead, which fades the lights
 * in and starts the generator sounds in sequence.
 */
using System.Collections;
using BrandNewUI;
using Transport;
using UnityEngine;

namespace MainQuest
{
    public class TerminalHydra : Terminal
    {
        [SerializeField]
        [Header("This Terminal")]
        private Light[] m_Lights;
        
        [SerializeField] private StreetLamp[] m_StreetLamps;
        [SerializeField] private AudioSource[] m_AudioSourceGenerators;
        [SerializeField] private ParticleSystem[] m_Particles;
        [SerializeField] private GameObject m_GeneratorSlot;
        
        
        private bool m_Activated = false;
        private bool m_Generator = false;
        private bool m_KeyCard = false;
        
        /// <summary>
        /// Map reveal radius used in AuthPerformActive.
        /// </summary>
        private const int c_OpenRadius = 5;

        /// <summary>
        /// Intensity set directly on every light when the Active state is restored, with no fade.
        /// </summary>
        private const float finalLightIntensity = 1.9F;

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            UpdateState();
        }

        /// <summary>
        /// Only NonActive and Active are handled; any other state leaves the scene objects as they
        /// are.
        /// </summary>
        private void UpdateState()
        {
            switch (Data.State)
            {
                case TerminalState.NonActive:
                    m_GeneratorSlot.SetActive(false);
                    
                    foreach (var light in m_Lights)
                    {
                        light.enabled = false;
                    }
                    
                    foreach (var source in m_AudioSourceGenerators)
                    {
                        source.enabled = false;
                    }

                    foreach (var particle in m_Particles)
                    {
                        // Particles are paused rather than stopped while the generator is missing.
                        particle.Pause();
                    }
                    break;
                
                case TerminalState.Active:
                    m_GeneratorSlot.SetActive(true);
                    
                    foreach (var light in m_Lights)
                    {
                        light.intensity = finalLightIntensity;
                    }

                    // Street lamps receive LightOn(false) here, while HydraOn passes true.
                    foreach (var streetLamp in m_StreetLamps)
                    {
                        streetLamp.LightOn(false);
                    }
                    break;
            }
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            Locator.QuestSystem
                .NotifyEvent(TaskDependency.DependencyType.QuestEvent, "HydraRadioStationIsActivated");
            "Interface:RadiostationActivation".T().ToChat();
            Locator.ObjectCreator.MapController.OpenPosition(KeyValueStorage.UID.Invalid, transform.position, c_OpenRadius);
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            StartCoroutine(HydraOn());
            m_GeneratorSlot.SetActive(true);
            LoopBubbles(new[] {"Dialog:M7Hydra:Msg1_2"}, -1f);
        }

        protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformNonActive(sender);

            // Without the key card, no generator is consumed and the state does not change.
            if (!Locator.QuestSystem.CheckQuestItem("KeyCardVapor3C"))
                return;
            
            // The state changes only when ConsumeGenerator reports success.
            if (TerminalUtility.ConsumeGenerator())
            {
                AuthSetState(TerminalState.Active);
                AuthPerform();
            }
        }
        
        protected override void PostDeserialize()
        {
            base.PostDeserialize();
            // Re-applies the scene setup whenever new state data arrives.
            UpdateState();
        }
        

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(new[] {"Terminal:RequiresGenerator"}, -1f);
        }


        private IEnumerator HydraOn()
        {
            foreach (var light in m_Lights)
            {
                // Each light fades from 0 back up to the intensity it had when this loop reached
                // it, in 0.1 steps.
                StartCoroutine(LightOn(light, light.intensity, 0.1f));
            }

            foreach (var cicadaLight in m_StreetLamps)
            {
                cicadaLight.LightOn(true);
            }

            StartCoroutine(MiniGeneratorStart());
            
            foreach (var particle in m_Particles)
            {
                particle.Play();

                // A child object is created for each particle system so that the spark sound plays
                // at that particle's position.
                var holder = new GameObject($"Audio {particle.name}");
                holder.transform.SetParent(particle.transform);
                holder.transform.position = particle.transform.position;

                Sound.LocalPlay(holder, "electric1.5", 20f);
            }
            

            // The generator audio sources start two seconds after the lights and particles.
            yield return new WaitForSeconds(2f);
            
            foreach (var source in m_AudioSourceGenerators)
            {
                source.enabled = true;
                source.PlayWithLog();
            }
        }
        
        public IEnumerator MiniGeneratorStart()
        {
            // The start sound plays first, and the looping work sound follows two seconds later.
            Sound.CmdPlay("GeneratorOn", 25f);

            yield return new WaitForSeconds(2f);
            
            Sound.CmdLoop("GeneratorSmallWork", 25);

        }
        
        /// <summary>
        /// The target intensity is captured by the caller before the light is zeroed. The value
        /// then rises by p_Delta every p_Time seconds while it stays at or below p_Intensity. E.g.
        /// a target of 1.9 with a delta of 0.1 takes about 20 steps, and the last value set is the
        /// last step not above 1.9.
        /// </summary>
        IEnumerator LightOn(Light p_Light, float p_Intensity, float p_Delta, float p_Time = 0.1f)
        {
            p_Light.intensity = 0;
            p_Light.enabled = true;

            var time = 0f;
            while (time <= p_Intensity)
            {
                p_Light.intensity = time;

                yield return new WaitForSeconds(p_Time);


                time = time + p_Delta;
            }
        }
    }
}
