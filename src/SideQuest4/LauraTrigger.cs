/*
 * A one-shot trigger volume. When a living player controlled on this peer enters, it drives the
 * terminal to Error and performs it, which broadcasts LauraEntryTriggerCmd. It then sets NonActive
 * and performs again, and that path removes the trigger.
 */
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public class LauraTrigger : Terminal
    {
        
        private void OnTriggerEnter(Collider p_Other)
        {
            var player = p_Other.GetComponent<Player>();
            // Only the peer with authority over the entering player reacts, so other peers that
            // see the same player do not fire the trigger too.
            if (player == null || player.Dead || player.HasAuthority == false)
            {
                return;
            }

            AuthSetState(TerminalState.Error);
            AuthPerform();
        }
        protected override void AuthPerformError(KeyValueStorage.UID sender)
        {
            base.AuthPerformError(sender);
            Broadcast(new LauraEntryTriggerCmd());
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }

        protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformNonActive(sender);
            Remove();
        }
    }
}
