/*
 * A terminal that, when activated on the authority peer, requests a new Target object at the
 * position and rotation of m_TargetPosition. Its error and non-active visuals only show the
 * matching looping bubbles.
 */
using UnityEngine;

namespace SideQuest1
{
    public class TargetConveyor : Terminal
    {
        [SerializeField]
        private Transform m_TargetPosition;

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            LocalClient.ObjectCreateHandler.RequestCreateWithPosition("Target", m_TargetPosition.position, m_TargetPosition.rotation, false);
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            LoopBubbles(m_Error);
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(m_NonActive);
        }
    }
}
