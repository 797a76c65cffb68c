/*
 * Plays the turret's particle system when the model becomes dead and stops it when it leaves the
 * dead state.
 */
using NetObjects;
using UnityEngine;

public class FinalTurretModel : ObjectModel
{
	protected override void HandleDeadState(bool dead)
	{
		base.HandleDeadState(dead);
		if (dead)
		{
            this.particles.Play();
		}
		else
		{
            this.particles.Stop();
		}
	}

    [Header("This turret")]
    public ParticleSystem particles;
}
