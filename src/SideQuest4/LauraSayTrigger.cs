/*
 * Fires a one-shot Laura dialogue when a living, locally controlled player enters the trigger. The
 * authoritative instance pairs each message with the emotion at the same index, broadcasts all of
 * them in one command and removes itself.
 */
using System.Collections.Generic;
using NetObjects;
using Transport;
using UnityEngine;

namespace SideQuest4
{
    public class LauraSayTrigger : NetBehaviourWithoutData
    {
        [SerializeField] private string[] m_Messages;
        [SerializeField] private LauraEmotion[] m_Emotions;

        private void OnTriggerEnter(Collider p_Other)
        {
            var l_Player = p_Other.GetComponent<Player>();
            if (l_Player == null || l_Player.Dead || !l_Player.HasAuthority)
            {
                return;
            }
            if (this.HasAuthority)
            {
                var l_Messages = new List<LauraMessage>();
                for (int i = 0; i < m_Messages.Length; i++)
                {
                    // m_Emotions needs at least as many entries as m_Messages, or this indexing
                    // throws.
                    l_Messages.Add(new LauraMessage(m_Messages[i], m_Emotions[i]));
                }
                Broadcast(new LauraSayTriggerCmd
                {
                    Messages = l_Messages.ToArray(),
                });
                Remove();
            }
        }
    }
}
