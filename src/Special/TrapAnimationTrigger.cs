/*
 * A trap terminal that fires when a living player enters its trigger. Entry is handled only where
 * this object has authority: it sets the state to Active and calls AuthPerform. AuthPerformActive
 * in turn sets NonActive and calls AuthPerform again. Both visual handlers replay the Break
 * animation; the active one also plays a sound and disables the capsule collider, and the
 * non-active one hides the bone object.
 */
using UnityEngine;
using BrandNewUI;

namespace Special
{
    public class TrapAnimationTrigger : Terminal
    {
        [SerializeField] private Animator m_TrapAnimator;
        [SerializeField] private GameObject Bone;
        
        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            // ResetTrigger clears any Break trigger still pending, so only one Break fires.
            m_TrapAnimator.ResetTrigger("Break");
            m_TrapAnimator.SetTrigger("Break");
            Sound.CmdPlay("TrapWoodFall", 20f);
            GetComponent<CapsuleCollider>().enabled = false;
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            m_TrapAnimator.ResetTrigger("Break");
            m_TrapAnimator.SetTrigger("Break");
            Bone.SetActive(false);
        }

        private void OnTriggerEnter(Collider other)
        {
            if(m_TrapAnimator == null) return;

            Player player = other.GetComponent<Player>();
            if (player == null || player.Dead || !HasAuthority) return;

            AuthSetState(TerminalState.Active);
            AuthPerform();
        }
    }
}
