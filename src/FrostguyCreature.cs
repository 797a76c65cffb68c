/*
 * Defines a creature that treats Burners as prey only while they burn and snuffs out burning ones
 * instead of attacking them. GenerateStateFactories puts a custom hunt factory ahead of the patrol
 * and idle factories. That factory builds FrostguyHuntState, whose Updating coroutine picks the
 * closest easy enemy on each run and then either acts on it in range or moves toward it.
 */
using System;
using UnityEngine;
using System.Collections;

public class FrostguyCreature : Creature
{
	protected override BaseStateFactory[] GenerateStateFactories()
	{
		return new BaseStateFactory[] { new FrostguyHuntStateFactory(this), new PatrolStateFactory(this), new IdleStateFactory(this) };
	}

	public override TargetType MyTargetType(IObjectModel target)
	{
		var type = base.MyTargetType(target);
		// A Burner that the base rules class as an easy enemy is reported as neutral unless it is
		// currently burning.
		if (target is Burner && type == TargetType.EasyEnemy)
		{
			return (target as Burner).IsBurning ? TargetType.EasyEnemy : TargetType.Neutral;
		}
		return type;
	}

	protected class FrostguyHuntStateFactory : HuntStateFactory
	{
		readonly FrostguyCreature creature;

		public FrostguyHuntStateFactory(FrostguyCreature creature) : base(creature)
		{
			this.creature = creature;
		}

		protected override BaseState CreateState()
		{
			return new FrostguyHuntState(creature);
		}
	}

	protected class FrostguyHuntState : HuntState
	{
		readonly FrostguyCreature creature;

		public FrostguyHuntState(FrostguyCreature creature) : base(creature)
		{
			if (creature == null) { throw new ArgumentNullException("creature"); }
			this.creature = creature;
		}

		public override IEnumerator Updating()
		{
			creature.Sound.CmdPlayAmbient(SoundType.Hunt, 10f);
			creature.AuthSetTarget(creature.ClosestEasyEnemy, false, 0f);
			// Ends this run when there is no target or the target cannot be attacked.
			if (!creature.HasTarget || !creature.Target.Attackable) yield break;

			// Acting needs both the distance inside attackRange and canAttack; otherwise the
			// creature only closes in when CanFind allows.
			if (Vector3.Distance(creature.Position, creature.Target.Position) < creature.attackRange.value && creature.canAttack)
			{
				if (creature.Target is Burner)
					(creature.Target as Burner).CmdSnuffOut();
				else
					creature.AuthAttackTarget();
			}
			else if (creature.CanFind)
				yield return creature.Finding(creature.Target, 0f);
		}
	}
}
