/*
 * Runs an ignitable junk pile as three networked states. Unbroken moves to Burning when a player
 * carrying an incendiary item uses it, or through CmdIgnite. Burning moves to Exploded after
 * m_ExplosionDelay seconds. On the authority, Exploded plays the explosion sound and damages
 * players inside the damage sphere once. On every peer it hides the junk, plays the explosion
 * particles and shakes the camera. The pile accepts use only while Unbroken, and the burn
 * countdown is kept in Data.BurningTimeout so it is synced with the terminal data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NetObjects
{
    public class ExplosiveJunkpile : NewTerminal<ExplosiveJunkpileData>, IIgnitable
    {
        [SerializeField]
        protected GameObject m_JunkRoot;
        [SerializeField]
        protected ParticleSystem m_FireParticles;
        [SerializeField]
        protected ParticleSystem m_ExplosionParticles;
        /// <summary>
        /// Seconds from entering Burning until the switch to Exploded.
        /// </summary>
        [SerializeField]
        protected float m_ExplosionDelay;
        [SerializeField]
        protected string m_ExplosionSound;
        /// <summary>
        /// Passed as the distance argument of Sound.CmdPlay for the explosion sound.
        /// </summary>
        [SerializeField]
        protected float m_ExplosionDistance;
        /// <summary>
        /// Optional; when null, the explosion deals no damage.
        /// </summary>
        [SerializeField]
        protected SphereCollider m_ExplosionDamageArea;
        [SerializeField]
        protected float m_ExplosionDamage;

        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var unbroken  = new Unbroken(this);
                var burning = new Burning(this);
                var exploded = new Exploded(this);

                return new Dictionary<string, INewTerminalState>
                {
                    { unbroken.Id, unbroken },
                    { burning.Id, burning },
                    { exploded.Id, exploded }
                };
            }
        }

        private INewTerminalState UnbrokenState => GetStateById("Unbroken");
        
        private INewTerminalState BurningState => GetStateById("Burning");
        
        private INewTerminalState ExplodedState => GetStateById("Exploded");

        /// <summary>
        /// The base rules are checked first, then use is allowed only in Unbroken, so a burning or
        /// exploded pile rejects players.
        /// </summary>
        public override bool CanBeUsedBy(Player sender)
        {
            if (!base.CanBeUsedBy(sender))
            {
                return false;
            }

            return State.IsEqual(UnbrokenState);
        }

        public override bool IsEnabled
        {
            get
            {
                if (!base.IsEnabled)
                {
                    return false;
                }

                // Mirrors CanBeUsedBy: the pile shows as enabled only while Unbroken.
                return State.IsEqual(UnbrokenState);
            }
        }

        /// <summary>
        /// Ignition from outside works only on an Unbroken pile; later calls while burning or
        /// exploded are ignored.
        /// </summary>
        public void CmdIgnite()
        {
            if (State.IsEqual(UnbrokenState))
            {
                CmdSetState(BurningState);
            }
        }

        /// <summary>
        /// Null is treated as not matching, so an empty weapon or tool slot never counts as an
        /// incendiary.
        /// </summary>
        private bool IsRequiredItem(Item item)
        {
            if (item == null)
            {
                return false;
            }
            return item.ContainsTag(ItemTag.Incendiary);
        }
        
        public class Unbroken : NewTerminalState<ExplosiveJunkpile>
        {
            public override string Id
            {
                get { return "Unbroken"; }
            }

            public Unbroken(ExplosiveJunkpile terminal) : base(terminal)
            {
            }

            /// <summary>
            /// Checks the equipped weapon first, then every tool; the first incendiary found starts
            /// Burning and returns. A sender that is not a player, or a player without an
            /// incendiary item, falls through to a notification sent back to that sender.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                var player = Terminal.Locator.ObjectCreator.Get<Player>(sender);
                if (player != null)
                {
                    if (Terminal.IsRequiredItem(player.equipment.EquippedWeapon)
                        || player.equipment.Tools.Any(i => Terminal.IsRequiredItem(i)))
                    {
                        Terminal.AuthSetState(Terminal.BurningState);
                        return;
                    }
                }

                // The sender's UID is cast to the receiver id, so only the player who tried to use
                // the pile sees the notification.
                Terminal.SendRpc(new ActorShowNotificationRpc { 
                        Receiver = (uint)sender,
                        NotificationText = "Simple:FireStarter"
                    },
                    true,
                    Channel.ReliableSequenced, 
                    true);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.m_JunkRoot.SetActive(true);
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.m_JunkRoot.SetActive(true);
            }
        }
        
        public class Burning : NewTerminalState<ExplosiveJunkpile>
        {
            public override string Id
            {
                get { return "Burning"; }
            }

            public Burning(ExplosiveJunkpile terminal) : base(terminal)
            {
            }

            /// <summary>
            /// Starts the burn countdown and marks the data dirty, so peers receive the new timeout
            /// with the terminal data.
            /// </summary>
            public override void AuthEnterState()
            {
                base.AuthEnterState();
                Data.BurningTimeout = Terminal.StartTimeout();
                SetDirty("SpreadingTimeout");
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.m_JunkRoot.SetActive(true);
                Terminal.m_FireParticles.Play();
            }

            public override void OnUpdate()
            {
                base.OnUpdate();
                if (!HasAuthority)
                {
                    return;
                }

                // For example, with m_ExplosionDelay set to 5, the pile explodes about 5 seconds
                // after it started burning.
                if (Terminal.AuthCheckTimeout(ref Data.BurningTimeout, Terminal.m_ExplosionDelay))
                {
                    Terminal.AuthSetState(Terminal.ExplodedState);
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.m_JunkRoot.SetActive(true);
                Terminal.m_FireParticles.Play();
            }
        }
        
        public class Exploded : NewTerminalState<ExplosiveJunkpile>
        {
            public override string Id
            {
                get { return "Exploded"; }
            }

            public Exploded(ExplosiveJunkpile terminal) : base(terminal)
            {
            }

            /// <summary>
            /// Runs once, on the authority, as the state is entered. The sound plays only if a
            /// Sound component is present, and each player inside the sphere at that moment is hit
            /// once.
            /// </summary>
            public override void AuthEnterState()
            {
                base.AuthEnterState();
                if (Terminal.Sound != null)
                {
                    Terminal.Sound.CmdPlay(Terminal.m_ExplosionSound, Terminal.m_ExplosionDistance);
                }

                if (Terminal.m_ExplosionDamageArea != null)
                {
                    var playersInDamageArea = Terminal.m_ExplosionDamageArea.GetObjectsInArea<Player>(LayerMask.GetMask("Player"));
                    foreach (var player in playersInDamageArea)
                    {
                        // The hit names the pile's UID as the source and the pile's position as
                        // the origin, with the configured damage amount.
                        player.CmdGetHit(Terminal.UID, Terminal.transform.position, Terminal.m_ExplosionDamage);
                    }
                }
            }

            /// <summary>
            /// Runs on each peer: stops the fire, plays the explosion, hides the junk and shakes
            /// the local camera.
            /// </summary>
            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.m_FireParticles.Stop();
                Terminal.m_ExplosionParticles.Play();
                Terminal.m_JunkRoot.SetActive(false);
                BrandNewUI.CameraMovement.instance.CameraShake.Shake(1f, 1f);
            }

            /// <summary>
            /// Keeps the junk hidden and the fire stopped, without replaying the explosion or the
            /// shake.
            /// </summary>
            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.m_FireParticles.Stop();
                Terminal.m_JunkRoot.SetActive(false);
            }
        }
    }
}
