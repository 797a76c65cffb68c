/*
 * Defines a creature with escape, friendly, hunt, patrol and idle states. Its hunt state targets
 * the closest easy enemy on each run. In range it attacks only when it can attack and
 * ClearToTarget passes; out of range it moves toward the target if CanFind allows.
 */
using System.Collections;

public class ZombieCreature : Creature
{
	protected override BaseStateFactory[] GenerateStateFactories()
	{
		return new BaseStateFactory[] { new EscapeStateFactory(this), new FriendlyStateFactory(this), new ZombieHuntStateFactory(this), new PatrolStateFactory(this), new IdleStateFactory(this) };
	}

	protected class ZombieHuntStateFactory : HuntStateFactory
	{
		readonly ZombieCreature zombieCreature;

		public ZombieHuntStateFactory(ZombieCreature creature) : base(creature)
		{
			this.zombieCreature = creature;
		}

		protected override BaseState CreateState()
		{
			return new ZombieHuntState(zombieCreature);
		}
	}

	protected class ZombieHuntState : HuntState
	{
		public ZombieHuntState(ZombieCreature zombie) : base(zombie) { }

		public override IEnumerator Updating()
		{
			// The creature is read from the base field bcu and cast, so this state must be built
			// with a ZombieCreature.
			var zombie = (ZombieCreature)this.bcu;
			zombie.Sound.CmdPlayAmbient(SoundType.Hunt, 10f);
			zombie.AuthSetTarget(zombie.ClosestEasyEnemy, false, 0f);
			if(!zombie.HasTarget) yield break;

			float distanceToEnemy = (zombie.Target.Position - zombie.Position).magnitude;
			if (distanceToEnemy < zombie.attackRange.value)
			{
				if (zombie.canAttack && zombie.ClearToTarget(distanceToEnemy, 30, true))
					zombie.AuthAttackTarget();
			}
			else if (zombie.CanFind)
				yield return zombie.Finding(zombie.Target, 0f);
		}
	}
}
