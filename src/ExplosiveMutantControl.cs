/*
 * Blocks attacking and moving under the death blocker, then sets the Fall trigger to start the
 * fall.
 */
using UnityEngine;

public class ExplosiveMutantControl : CreatureControl
{
    public void AuthFallForExplosion()
    {
        AuthSetCanAttack(AttackBlocker.Death, false);
        AuthSetCanMove(MoveBlocker.Death, false);
        AuthSetTrigger("Fall");
	}
}
