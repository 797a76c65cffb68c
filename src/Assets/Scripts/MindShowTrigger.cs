/*
 * Runs the serialized mind id through a player's mind system when a collider enters this trigger,
 * but only for a living Player found among the collider's parents that has authority.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class MindShowTrigger : MonoBehaviour
    {
        [SerializeField]
        private string m_MindId = "";

        public void OnTriggerEnter(Collider other)
        {
            if (m_MindId == null)
            {
                return;
            }

            var component = other.GetComponentInParent<Player>();

            if (component == null || component.Dead || !component.HasAuthority)
            {
                return;
            }

            component.MindSystem.Think(m_MindId, component, false);
        }
    }
}
