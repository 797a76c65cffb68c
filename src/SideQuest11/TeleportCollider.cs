/*
 * Trigger zone that keeps a list of the players currently inside it for TeleportTerminal. Dead
 * players are not added on entry, but an exit removes the player either way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SideQuest11
{
    public class TeleportCollider : MonoBehaviour
    {
        public IEnumerable<Player> Players => m_Players;
        
        private List<Player> m_Players = new List<Player>();

        private void OnTriggerEnter(Collider other)
        {
            Player player = other.GetComponent<Player>();
            if (player == null || player.Dead)
                return;
            
            // There is no duplicate check: a player entering twice is listed twice, and each exit
            // removes one entry.
            m_Players.Add(player);
        }

        private void OnTriggerExit(Collider other)
        {
            Player player = other.GetComponent<Player>();
            if (player != null)
            {
                m_Players.Remove(player);
            }
        }
    }
}
