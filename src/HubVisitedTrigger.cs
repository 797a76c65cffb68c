/*
 * Marks the hub as visited by sending HubSetVisitedCmd to the hub counter. This happens for a
 * living player whose own client controls it and who is not yet recorded.
 */
using Transport;
using UnityEngine;
using NetObjects;

public class HubVisitedTrigger : NetBehaviourWithoutData
{
    private void OnTriggerEnter(Collider other)
    {
        Player player = other.GetComponent<Player>();
        if (!(player == null) && !player.Dead && player.HasAuthority && !Locator.DayNightControl.HubCounter.IsHubVisitedBy(player.UID))
        {
            Locator.DayNightControl.HubCounter.SendCommand(new HubSetVisitedCmd
            {
                PlayerUID = player.UID
            });
        }
    }
}
