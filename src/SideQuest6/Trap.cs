/*
 * Pressure trigger. When a Player-tagged collider enters it on the authority side, it switches to
 * Active if it is not Active already and performs, which plays the bell sound and the trap
 * animation.
 */
using Transport;
using UnityEngine;
using KeyValueStorage;

namespace SideQuest6
{
    /// <summary>
    /// Триггер под ногами.
    /// </summary>
    public class Trap : Terminal
    {
        [Header("This")]
        [SerializeField]
        private Animator trap;

        private void OnTriggerEnter(Collider other)
        {
            if (HasAuthority)
            {
                // The State check ignores entries while the trap is already Active.
                if (other.tag == "Player" && State != TerminalState.Active)
                {
                    AuthSetState(TerminalState.Active);
                    AuthPerform();
                }
            }
        }

        protected override void VisualPerformActive(UID sender)
        {
            base.VisualPerformActive(sender);
            Sound.CmdPlay("bell", 10.0f, true);
            trap.SetTrigger("Action");
        }
    }
}
