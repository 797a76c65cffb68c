/*
 * A trigger volume. When a living player controlled on this peer enters, it performs the terminal
 * as Active. That broadcasts LauraTurretTriggerCmd and disables the volume's BoxCollider, so it
 * cannot fire again.
 */
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public class TurretTrigger : Terminal
    {
        private void OnTriggerEnter(Collider other)
        {
            var player = other.GetComponent<Player>();
            if (player == null || player.Dead || player.HasAuthority == false)
            {
                return;
            }

            AuthSetState(TerminalState.Active);
            AuthPerform();
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            Broadcast(new LauraTurretTriggerCmd());
            GetComponent<BoxCollider>().enabled = false;
        }
    }
}
