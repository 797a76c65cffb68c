/*
 * A buildable target that plays its Destroy animation when it dies, waits for the length of the
 * current animator state and then runs Disappearing for two seconds. Its Area is turned off while
 * dead, and an upgrade restarts the base-layer animation from the beginning.
 */
using System.Collections;
using Transport;
using UnityEngine;


namespace SideQuest1
{
    public class Target: Buildable
    {
        private float disappearTime = 2;

        protected override void UpgradeView(byte fromLevel, byte toLevel)
        {
            base.UpgradeView(fromLevel, toLevel);
            CurrentAnimator.Play(0, 0, 0.0f);
        }

        protected override void HandleDeadChangeEvent(ObjModelDeadChange rpc)
        {
            base.HandleDeadChangeEvent(rpc);
            if (rpc.Dead)
                StartCoroutine(Dying());
        }

        protected override void HandleDeadState(bool dead)
        {
            base.HandleDeadState(dead);
            Area.enabled = !dead;
        }
        
        private IEnumerator Dying()
        {
            CurrentAnimator.SetTrigger("Destroy");
            yield return new WaitForSeconds(CurrentAnimator.GetCurrentAnimatorStateInfo(0).length);
            yield return Disappearing(disappearTime);
        }

    }
}
