/*
 * Junk pile variant whose exploded state also breaks through the level. It reuses the Unbroken and
 * Burning states and registers MadnessExploded under the Id "Exploded". On the authority side,
 * entering that state plays the explosion sound, forces the linked door into Error and performs
 * it, and raises the S6FindWayToGarage quest event. On clients it swaps the junk for the crushed
 * underground and floor pieces and triggers the explosion animation.
 */
using System.Collections.Generic;
using UnityEngine;
using NetObjects;
using Transport;

namespace SideQuest6
{
    public class MadnessExplosiveJunkpile : ExplosiveJunkpile
    {
        [SerializeField] private Door m_CrushedDoor;
        //Разрушаемая взрывом часть уровня
        [SerializeField] private GameObject m_CrushedUnderground;
        [SerializeField] private GameObject m_CrushedFloor;
        [SerializeField] private Animator m_ExplosionAnimation;

        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var unbrokenState = new Unbroken(this);
                var burningState = new Burning(this);
                var explodedState = new MadnessExploded(this);

                return new Dictionary<string, INewTerminalState>()
                {
                    {unbrokenState.Id, unbrokenState},
                    {burningState.Id, burningState},
                    {explodedState.Id, explodedState}
                };
            }
        }
        
        public class MadnessExploded : NewTerminalState<MadnessExplosiveJunkpile>
        {
            public override string Id => "Exploded";

            public MadnessExploded(MadnessExplosiveJunkpile terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();

                Terminal?.Sound.CmdPlay(Terminal.m_ExplosionSound, Terminal.m_ExplosionDistance);
                Terminal.m_CrushedDoor.SendSetStateCmd(TerminalState.Error);
                Terminal.m_CrushedDoor.Perform();
                //Взорван Завал
                Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S6FindWayToGarage"));
            }

            /// <summary>
            /// The one-off effects, the explosion particles and the camera shake, are played only
            /// here.
            /// </summary>
            public override void VisualEnterState()
            {
                base.VisualEnterState();

                Terminal.m_FireParticles.Stop();
                Terminal.m_ExplosionParticles.Play();
                Terminal.m_JunkRoot.SetActive(false);
                BrandNewUI.CameraMovement.instance.CameraShake.Shake(1, 1);
                Terminal.m_CrushedUnderground.SetActive(true);
                Terminal.m_CrushedFloor.SetActive(true);
                Terminal.m_ExplosionAnimation.SetTrigger("Explosion");
            }

            /// <summary>
            /// Reapplies the resulting scene without the explosion particles or the camera shake,
            /// so restoring the state sets the crushed level without replaying the blast.
            /// </summary>
            public override void UpdateVisualState()
            {
                base.UpdateVisualState();

                Terminal.m_FireParticles.Stop();
                Terminal.m_JunkRoot.SetActive(false);
                Terminal.m_CrushedUnderground.SetActive(true);
                Terminal.m_CrushedFloor.SetActive(true);
                Terminal.m_ExplosionAnimation.SetTrigger("Explosion");
            }
        }
    }
}
