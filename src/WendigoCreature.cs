/// <summary>
/// Creature whose state factories put a burning state first, ahead of escape, hunt, patrol and
/// idle. The burning factory applies while bct has the WendigoFire effect. The state it creates
/// plays the stagger sound, counts as in battle and has an empty return call. Its Updating
/// coroutine starts burning on the creature control and checks every 0.1 seconds until bcu no
/// longer has WendigoFire. It then stops burning, which raises the control's BurningStopped event.
/// </summary>
public class WendigoCreature : Creature
{
    protected override BaseStateFactory[] GenerateStateFactories()
    {
        return new BaseStateFactory[] {new BurningStateFactory(this), new EscapeStateFactory(this), new HuntStateFactory(this), new PatrolStateFactory(this), new IdleStateFactory(this)};
    }

    private class BurningStateFactory : BaseStateFactory
    {
        public BurningStateFactory(Creature creature) : base(creature)
        {
        }

        public override bool Applicable()
        {
            return bct.HasEffect("WendigoFire");
        }

        protected override BaseState CreateState()
        {
            return new BurningState(bct);
        }
    }

    private class BurningState : BaseState
    {
        public BurningState(Creature creature) : base("Burning", creature)
        {
            creature.Sound.CmdPlay(SoundType.WendigoStaggerStart, 10f, false, true);
        }

        public override bool InBattle()
        {
            return true;
        }

        public override System.Collections.IEnumerator ReturnCall(UnityEngine.Vector3 target)
        {
            yield break;
        }

        public override System.Collections.IEnumerator Updating()
        {
            (bcu.Control as WendigoCreatureControl).AuthStartBurning();
            UnityEngine.WaitForSeconds wait = new UnityEngine.WaitForSeconds(0.1f);

            while (bcu.HasEffect("WendigoFire"))
            {
                yield return wait;
            }

            (bcu.Control as WendigoCreatureControl).AuthStopBurning();
        }
    }
}
