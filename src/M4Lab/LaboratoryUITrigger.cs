/*
 * Raises the M3ReadyToGo quest event when a player enters this trigger collider; leaving it only
 * looks up the player.
 */
using UnityEngine;
using BrandNewUI;


namespace M4Lab
{
    public class LaboratoryUITrigger : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            Player player = other.GetComponent<Player>();
            // Dead players and players without authority are ignored.
            if (player == null || player.Dead || !player.HasAuthority)
                return;

            QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "M3ReadyToGo");
        }

        private void OnTriggerExit(Collider other)
        {
            Player player = other.GetComponentInParent<Player>();
            if (player == null)
                return;
        }

    }
}
