/*
 * Defines a creature whose AI checks escape first, then hunt, patrol and idle. Escape applies
 * after an attack or within two seconds of an escape starting, and only while the closest easy
 * enemy was seen within the last two seconds. The escape state clears the attack flag and stamps
 * its start time.
 */
using UnityEngine;

namespace NetObjects {
    public class GhostCreature : Creature {
        protected class GhostEscapeStateFactory : BaseStateFactory {
            readonly float escapeTargetValidTime = 2f;

            private readonly PeriodicCache<IObjectModel> enemyCache;
            private float lastTimeSawEscapeTarget = 0f;

            public GhostEscapeStateFactory(Creature creature) : base(creature) {
                // Wraps the lookup of the first closest easy enemy, or null if there is none, in a
                // PeriodicCache with a 0.4 period.
                enemyCache = new PeriodicCache<IObjectModel>(
                            () => { return (creature as GhostCreature).ClosestEasyEnemies.Count > 0 ? (creature as GhostCreature).ClosestEasyEnemies[0] : null; },
                            0.4f);
            }

            public override bool Applicable() {
                if (enemyCache.GetValue() != null)
                    lastTimeSawEscapeTarget = Time.time;

                // For example, if the enemy was last seen at 10.0 and the time is now 12.0, escape
                // is not applicable.
                if (Time.time - lastTimeSawEscapeTarget >= escapeTargetValidTime)
                    return false;

                return (bct as GhostCreature).m_AttackPerformed || Time.time - (bct as GhostCreature).m_EscapeStartTime < escapeTargetValidTime;
            }

            protected override BaseState CreateState() {
                return new GhostEscapeState(enemyCache.GetValue(), bct);
            }
        }

        protected class GhostEscapeState : EscapeState {
            public GhostEscapeState(IObjectModel enemy, Creature creature) : base(enemy, creature) {
                (creature as GhostCreature).m_EscapeStartTime = Time.time;
                (creature as GhostCreature).m_AttackPerformed = false;
            }
        }

        private bool m_AttackPerformed = false;
        private float m_EscapeStartTime = 0;

        protected override Creature.BaseStateFactory[] GenerateStateFactories() {
            return new BaseStateFactory[]{
            new GhostEscapeStateFactory(this),
            new HuntStateFactory(this),
            new PatrolStateFactory(this),
            new IdleStateFactory(this),
            };
        }

        public override void AuthAttack(Vector3 targetPosition, bool isSprint) {
            base.AuthAttack(targetPosition, isSprint);
            // Set after the base attack. It keeps escape applicable until the next
            // GhostEscapeState clears it.
            m_AttackPerformed = true;
        }
    }
}
