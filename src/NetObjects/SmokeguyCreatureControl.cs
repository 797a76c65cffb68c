/*
 * Authority-side helpers for the smoke creature's animator. Throwing plays a sound and fires the
 * Throw trigger, and death also blocks attacking and moving before firing the Death trigger.
 */
using UnityEngine;

namespace NetObjects {
	public class SmokeguyCreatureControl : CreatureControl {
        ////////////////////
        // NET (AUTH)
        ////////////////////

        public void AuthThrowBlob() {
            Creature.Sound.CmdPlay(SoundType.SmokeguyThrow);
            AuthSetTrigger("Throw");
        }

        public void AuthSetDeath() {
            Creature.Sound.CmdPlay(SoundType.SmokeguyDeath);
            AuthSetCanAttack(AttackBlocker.Death, false);
            AuthSetCanMove(MoveBlocker.Death, false);
            AuthSetTrigger("Death");
        }
    }
}
