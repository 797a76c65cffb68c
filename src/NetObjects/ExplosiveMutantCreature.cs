/*
 * Defines a creature that counts down to its own death once it starts hunting, then explodes,
 * damaging and pushing nearby players and enemies. Entering the hunt state calls
 * AuthSetDelayedDeath, which on the authority starts a timer coroutine and sends an RPC carrying
 * the start time. Each instance that handles that RPC runs a visual coroutine that ramps the
 * emission colour from standard to charged. Death comes when the timer reaches
 * m_HuntExplosionDelay, or through an attack that makes the control fall, whose animation event
 * calls AuthDie. AuthDie then calls AuthExplode, and HandleDeadState plays the particles and snaps
 * the colour to charged.
 */
using UnityEngine;
using System.Collections;

namespace NetObjects {
	public class ExplosiveMutantCreature : Creature {

        protected class ExplosiveMutantHuntStateFactory : HuntStateFactory
        {
            //---Instance methods---
            public ExplosiveMutantHuntStateFactory(Creature creature) : base(creature) { }

            //---Protected methods---
            protected override BaseState CreateState()
            {
                return new ExplosiveMutantHuntState(bct);
            }
        }

        protected class ExplosiveMutantHuntState : HuntState
        {
            //--- Instance methods ---
            public ExplosiveMutantHuntState(Creature creature) : base("ExplosiveMutantHunt", creature) { }

            //---Public properties---
            public override bool IsHuntState {
                get { return true; }
            }

            //---Public methods---
            public override void Attach()
            {
                base.Attach();
                // Starts the explosion countdown each time this state attaches. A countdown that
                // is already running is not restarted, because AuthSetDelayedDeath starts one only
                // while m_AuthDeathTimer is negative.
                ExplosiveCreature.AuthSetDelayedDeath();
            }

            //---Private properties---
            private ExplosiveMutantCreature ExplosiveCreature {
                // Null when the owning creature is not an ExplosiveMutantCreature, because of the
                // as cast.
                get { return bcu as ExplosiveMutantCreature; }
            }
        }

        const string BLAST_EFFECT = "ExplosionMutantBlast";

		protected override bool canSprint { get { return false; } }

        ////////////////////
        //Exposed to inspector
        [SerializeField]
		ParticleSystem m_ExplosionPartices;
		[SerializeField]
		float m_HuntExplosionDelay;
        [SerializeField]
        [Range(0f, 30f)]
		float m_ExplosionRadius;
		[SerializeField]
		float m_ExplosionDamage;
		[SerializeField]
		float m_ExplosionForce;

        [ColorUsage(false, true)]
        [SerializeField]
        Color m_StandardColor;
        [ColorUsage(false, true)]
        [SerializeField]
        Color m_ChargedColor;
        //Exposed to inspector
        ////////////////////

        Coroutine m_VisualRoutine;
        /// <summary>
        /// A value of -1 means no authority countdown is running. AuthDelayedDeathRoutine sets it
        /// to 0 on its first step and back to -1 when it ends.
        /// </summary>
        float m_AuthDeathTimer = -1f;
        /// <summary>
        /// Elapsed countdown on this instance. It is seeded from the RPC start time, so an instance
        /// that receives the RPC late resumes partway through.
        /// </summary>
        float m_VisualDeathTimer = -1f;

        MaterialColorChanger m_ColorChanger;
        /// <summary>
        /// Finds the MaterialColorChanger on this object or its children and caches it. If none is
        /// found, the lookup repeats on every access.
        /// </summary>
        MaterialColorChanger ColorChanger {
            get {
                var temp = m_ColorChanger ?? GetComponentInChildren<MaterialColorChanger>();
                return m_ColorChanger = temp;
            }
        }

        //---Protected methods---
        protected override Creature.BaseStateFactory[] GenerateStateFactories()
        {
            return new BaseStateFactory[]{
            new ExplosiveMutantHuntStateFactory(this),
            new IdleStateFactory(this),
            };
        }

        //---Protected properties---
        protected ExplosiveMutantControl Control {
            get { return base.Control as ExplosiveMutantControl; }
        }

        //---Public methods---
        public override void OnInit(bool hasAuthority) {
            base.OnInit(hasAuthority);
            // Every instance registers this handler, so the colour ramp runs wherever the RPC is
            // received, measured from the authority's start time.
            Identity.RegisterRPCHandler<Transport.ExplosiveMutantEffectRpc>(rpc => {
                VisualSetDelayedDeath(rpc.StartTime);
            });
        }

        // AI attack (AI server only),
        // sprint - always false.
        public override void AuthAttack(Vector3 targetPosition, bool isSprint) {
            // The target and the sprint flag are ignored. The attack is a fall whose animation
            // event, AuthFallAnimationComplete, kills the creature and so triggers the explosion.
            if(!Dead)
                Control.AuthFallForExplosion();
        }

        protected override void AuthDie(){
            base.AuthDie();
            // The explosion follows the base death handling. AuthExplode does nothing without
            // authority.
            AuthExplode();
        }

        protected override void HandleDeadState(bool dead) {
            base.HandleDeadState(dead);
            if(dead) {
                m_ExplosionPartices.Play(true);
                // Stops the colour ramp so it cannot overwrite the charged colour set next.
                if(m_VisualRoutine != null)
                    StopCoroutine(m_VisualRoutine);

                ColorChanger.MaterialEmissionColor = m_ChargedColor;
            }
        }

        //Called from controller animation event.
        void AuthFallAnimationComplete() {
            if (!HasAuthority)
                return;

            AuthDie();   
        }

        void AuthExplode() {
            if (!HasAuthority)
                return;
            
            // Only non-trigger colliders on the Player and Enemy layers inside the radius are
            // gathered. A target with several colliders is hit once per collider.
            var colliders = Physics.OverlapSphere(transform.position, m_ExplosionRadius, LayerMask.GetMask("Player", "Enemy"), QueryTriggerInteraction.Ignore);
            foreach(var c in colliders) {
                var m = c?.GetComponentInParent<IObjectModel>();

                if(m != null) {
                    var distance = (m.transform.position - transform.position).magnitude;
                    // Damage falls off linearly with the distance of the model's transform. For
                    // example, with radius 10 and distance 4 the multiplier is 0.6, and a
                    // transform beyond the radius gets 0.
                    var damageMplier = Mathf.Clamp01(1f - (distance / m_ExplosionRadius));
                    m.CmdGetHit(UID, transform.position, m_ExplosionDamage * damageMplier, false);
                }

                var actor = c?.GetComponentInParent<IActor>();
                if(actor != null)
                    actor.CmdAddEffect(BLAST_EFFECT, false);

                var r = c?.GetComponentInParent<Rigidbody>();
                if(r != null)
                    r.AddExplosionForce(m_ExplosionForce, transform.position, m_ExplosionRadius);
            }

            // The explosion sound is played once per explosion, after all targets are handled.
            Sound.CmdPlay("Explosion", distance: 20);
        }

        //AUTH
        void AuthSetDelayedDeath() {
            if(!HasAuthority)
                return;

            if(m_AuthDeathTimer < 0f) {
                StartCoroutine(AuthDelayedDeathRoutine());
                // The start is stamped with DayNightControl time so that receivers can work out
                // how much of the countdown has already passed.
                SendRpc(new Transport.ExplosiveMutantEffectRpc() { StartTime = Locator.DayNightControl.Time }, true, Transport.Channel.ReliableSequenced, true);
            }
        }

        void VisualSetDelayedDeath(float startTime) {
            m_VisualRoutine = StartCoroutine(VisualDelayedDeathRoutine(startTime));
        }

        IEnumerator AuthDelayedDeathRoutine() {
            if(!HasAuthority)
                yield break;

            m_AuthDeathTimer = 0f;
            // The loop stops early if the creature died some other way. A delay of 0 or less skips
            // the loop entirely.
            while(!Dead && m_AuthDeathTimer < m_HuntExplosionDelay) {
                m_AuthDeathTimer += Time.deltaTime;
                yield return null;
            }
            
            m_AuthDeathTimer = -1f;
            // Dies here only if still alive, so an earlier death does not run AuthDie a second
            // time.
            if(!Dead)
                AuthDie();
        }

        IEnumerator VisualDelayedDeathRoutine(float startTime) {

            // For example, if the elapsed value is 1 and the delay is 3, the colour starts one
            // third of the way to charged.
            m_VisualDeathTimer = Locator.DayNightControl.Time - startTime;

            while(m_VisualDeathTimer < m_HuntExplosionDelay) {

                m_VisualDeathTimer += Time.deltaTime;        
                
                // The clamp keeps the colour at charged if the elapsed value overshoots the delay.
                ColorChanger.MaterialEmissionColor = Color.Lerp(m_StandardColor, m_ChargedColor, Mathf.Clamp01(m_VisualDeathTimer / m_HuntExplosionDelay));

                yield return null;
            }
        }
    }
}
