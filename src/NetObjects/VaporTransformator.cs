/*
 * Controls a set of transformators through three states. CmdDischarge moves from Inactive to
 * Discharging, and CmdDeactivate moves back. In Discharging the authority adds a player shock aura
 * and loops a generator sound; every 0.1 seconds, or when a SentinelCreature enters the trigger,
 * it gives a found sentinel the shock effect and switches to Broken, which nothing in this class
 * leaves. Particles play on each VaporTransformatorObject while discharging, and on breaking the
 * noise fades before explosions play. The static GetObjectsInArea helpers, also used by
 * GhoulmannTerminal, run physics overlap queries.
 */
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using UnityEngine;


namespace NetObjects
{
    [RequireComponent(typeof(Sound))]
    public class VaporTransformator : NewTerminal
    {
        public const float DISCHARGING_DURATION = 5;

        /// <summary>
        /// The player effect is the aura name added while discharging; the sentinel effect is
        /// applied to a sentinel that is caught in the shock.
        /// </summary>
        public const string PLAYER_ELECTRIC_SHOCK_EFFECT = "ElectricShock";
        public const string SENTINEL_ELECTRIC_SHOCK_EFFECT = "SentinelElectricShock";
        
        [SerializeField] private BoxCollider m_ElectricShockCollider;

        [SerializeField] private AuraHolder m_PlayerShockAuraHolder;

        [SerializeField] private float m_PlayerShockAuraAuraRadius;

        [SerializeField]
        [Space]
        private List<VaporTransformatorObject> m_TransformatorObjects;
        
        /// <summary>
        /// Each read creates new state instances keyed by Id; ToDictionary throws on a duplicate
        /// Id.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator => new INewTerminalState[]
        {
            new Inactive(this),
            new Discharging(this),
            new Broken(this),
        }.ToDictionary(i => i.Id);

        private INewTerminalState InactiveState => GetStateById(Inactive.ID);

        private INewTerminalState DischargingState => GetStateById(Discharging.ID);

        private INewTerminalState BrokenState => GetStateById(Broken.ID);

        /// <summary>
        /// Ignored unless Inactive, so repeated use while discharging or after breaking does
        /// nothing.
        /// </summary>
        public void CmdDischarge()
        {
            if (State.IsEqual(InactiveState))
                CmdSetState(DischargingState);
        }

        /// <summary>
        /// Only leaves Discharging; Broken is never reverted here.
        /// </summary>
        public void CmdDeactivate()
        {
            if (State.IsEqual(DischargingState))
                CmdSetState(InactiveState);
        }

        public void OnTriggerEnter(Collider other)
        {
            if (HasAuthority && State.IsEqual(DischargingState)) // all authority triggers damage
            {
                // die
                SentinelCreature sentinel = other.GetComponent<SentinelCreature>();
                // A sentinel touching the trigger while discharging breaks the transformators at
                // once, without waiting for the 0.1-second check in Discharging.
                if (sentinel != null)
                {
                    sentinel.CmdAddEffect(SENTINEL_ELECTRIC_SHOCK_EFFECT, false);
                    AuthSetState(BrokenState);
                }
            }
        }

        /// <summary>
        /// Finds components of type T on non-trigger colliders that overlap the box, using its
        /// world-space center, half its size as half extents, and its rotation. For example, a size
        /// of (4, 2, 6) gives half extents of (2, 1, 3). The default mask of -1 covers every layer,
        /// and colliders without a T are dropped.
        /// </summary>
        public static IEnumerable<T> GetObjectsInArea<T>(BoxCollider collider, int layerMask = -1) where T : Component
        {
            Collider[] colliders = Physics.OverlapBox(collider.transform.TransformPoint(collider.center), collider.size / 2,
                collider.transform.rotation, layerMask, QueryTriggerInteraction.Ignore);

            // The result is a lazy LINQ sequence, so GetComponent only runs when the caller
            // enumerates it.
            return colliders.Select(col => col.GetComponent<T>()).Where(obj => obj != null);
        }

        /// <summary>
        /// The same lookup with a sphere, using the world-space center and the collider's radius.
        /// </summary>
        public static IEnumerable<T> GetObjectsInArea<T>(SphereCollider collider, int layerMask = -1) where T : Component
        {
            Collider[] colliders = Physics.OverlapSphere(collider.transform.TransformPoint(collider.center), collider.radius,
                layerMask, QueryTriggerInteraction.Ignore);

            return colliders.Select(col => col.GetComponent<T>()).Where(obj => obj != null);
        }
        
        public class Inactive : NewTerminalState<VaporTransformator>
        {
            public const string ID = "Inactive";
            
            public override string Id => ID;

            public Inactive(VaporTransformator terminal) : base(terminal) { }

            /// <summary>
            /// In Inactive only the broken model is hidden; SetIntact and the particles are handled
            /// by Discharging.
            /// </summary>
            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                {
                    obj.TransformatorBroken.SetActive(false);
                }
            }
        }

        public class Discharging : NewTerminalState<VaporTransformator>
        {
            /// <summary>
            /// Period of the sentinel check. With m_LastUpdate starting at 0, a check at Time.time
            /// 2.35 runs and the next one waits until 2.45.
            /// </summary>
            private const float UPDATE_PERIOD = 0.1f;

            private float m_LastUpdate = 0;
            
            public const string ID = "Discharging";
            
            public override string Id => ID;

            public Discharging(VaporTransformator terminal) : base(terminal)
            {
            }

            /// <summary>
            /// The aura is added on entry and cleared in AuthExitState, so it lasts only while
            /// discharging.
            /// </summary>
            public override void AuthEnterState()
            {
                base.AuthEnterState();
                
                Terminal.m_PlayerShockAuraHolder.AuthAddAura(PLAYER_ELECTRIC_SHOCK_EFFECT, Terminal.m_PlayerShockAuraAuraRadius,
                    AuraTarget.Player);

                Terminal.Sound.CmdLoop("GeneratorSmallWork", 25);
            }

            /// <summary>
            /// Visual entry and UpdateVisualState both set each object intact and play its
            /// particles including children.
            /// </summary>
            public override void VisualEnterState()
            {
                base.VisualEnterState();
                
                foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                {
                    obj.SetIntact();
                    obj.ElectricityParticles.Play(true);
                }
            }

            public override void OnUpdate()
            {
                base.OnUpdate();

                if (HasAuthority && Time.time - m_LastUpdate >= UPDATE_PERIOD)
                {
                    m_LastUpdate = Time.time;
                    // Only the first sentinel found on the Enemy layer within the shock collider
                    // is taken; one is enough to break the transformators.
                    SentinelCreature sentinel = Terminal.m_ElectricShockCollider.GetObjectsInArea<SentinelCreature>(1 << LayerMask.NameToLayer("Enemy")).FirstOrDefault();

                    // die
                    if (sentinel != null)
                    {
                        sentinel.CmdAddEffect(VaporTransformator.SENTINEL_ELECTRIC_SHOCK_EFFECT, false);
                        Terminal.AuthSetState(Terminal.BrokenState);
                    }
                }
            }

            public override void AuthExitState()
            {
                base.AuthExitState();
                
                // Runs on any exit, whether to Inactive or Broken, so the player shock never lasts
                // beyond discharging.
                Terminal.m_PlayerShockAuraHolder.AuthClearAuras();
            }

            public override void VisualExitState()
            {
                base.VisualExitState();

                foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                {
                    obj.ElectricityParticles.Stop(true);
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                
                foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                {
                    obj.SetIntact();
                    obj.ElectricityParticles.Play(true);
                }
            }
        }

        public class Broken : NewTerminalState<VaporTransformator>
        {
            public const string ID = "Broken";
            
            public override string Id => ID;

            public Broken(VaporTransformator terminal) : base(terminal) { }

            
            /// <summary>
            /// The animated teardown only runs on entering Broken; UpdateVisualState sets the
            /// objects broken at once without it.
            /// </summary>
            public override void VisualEnterState()
            {
                base.VisualEnterState();
                Terminal.StartCoroutine(TurnOffElectricity());
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                {
                    obj.SetBroken();
                }
            }

            /// <summary>
            /// Over about 4 seconds, t rises by deltaTime / 4 per frame and noise strength falls
            /// from 20 to 0, e.g. 10 at t = 0.5. Emission is then zeroed, particles stop one frame
            /// later, and 1 second after that the explosion sound and particles play and each
            /// object is set broken.
            /// </summary>
            private System.Collections.IEnumerator TurnOffElectricity()
            {
                // Stopping first replaces the generator loop started in Discharging with the
                // molniya loop.
                Terminal.Sound.CmdStop();
                Terminal.Sound.CmdLoop("molniya", 10);
                float t = 0;
                while (t < 1f)
                {
                    ParticleSystem.NoiseModule noise;

                    foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                    {
                        // The noise module is a struct view, and assigning its strength writes
                        // through to the particle system.
                        noise = obj.ElectricityParticles.noise;
                        noise.strength = 20 - t * 20;
                    }

                    t += Time.deltaTime / 4.0f;
                    yield return new WaitForEndOfFrame();
                }

                foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                {
                    var emission = obj.ElectricityParticles.emission;
                    emission.rateOverTime = 0f;
                }

                yield return new WaitForEndOfFrame();

                foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                {
                    obj.ElectricityParticles.Stop(true);
                }
                
                yield return new WaitForSeconds(1.0f);
                
                Terminal.Sound.CmdStop();
                Terminal.Sound.CmdPlay("TowerFallOnSentinel", 25f, true);

                foreach (VaporTransformatorObject obj in Terminal.m_TransformatorObjects)
                {
                    obj.ExplosionParticles.Play(true);
                    obj.SetBroken();
                }
            }
        }
    }
}
