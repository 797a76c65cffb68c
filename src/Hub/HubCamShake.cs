/*
 * Shakes the camera while the terminal is Active and the local player stands inside its trigger.
 * The trigger callbacks track only the player with authority, and OnUpdate plays or stops the
 * shake on every update. Leaving the trigger or disabling the object stops the shake at once.
 */
using BrandNewUI;
using UnityEngine;

namespace Hub
{
    public class HubCamShake : Terminal
    {
        private CameraShake m_CamShake;
        private bool m_LocalPlayerInRange;
        private bool m_CanShake;

        /// <summary>
        /// Looks up the shake component on the main camera object before the first net update, which uses it.
        /// </summary>
        protected override void OnEnabledAndInitialized(bool hasAuthority)
        {
            base.OnEnabledAndInitialized(hasAuthority);
            // The shake component is looked up once here and reused by every OnUpdate and trigger
            // exit.
            m_CamShake = BrandNewUI.CameraMovement.instance.gameObject.GetComponent<CameraShake>();
        }

        private void OnTriggerEnter(Collider other)
        {
            var player = other.GetComponent<Player>();
            // Colliders of players without authority are ignored, so only the local player counts.
            if (player == null || !player.HasAuthority) 
                return;
            
            m_LocalPlayerInRange = true;
        }

        private void OnTriggerExit(Collider other)
        {
            var player = other.GetComponentInParent<Player>();
            if (player == null || !player.HasAuthority)
                return;
            
            m_LocalPlayerInRange = false;
            m_CamShake.Stop();
        }

        void OnDisable()
        {
            // Null-checked because OnDisable can run while m_CamShake is still unassigned.
            if (m_CamShake) m_CamShake.Stop();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            
            // Play is called again on each update for as long as this condition holds.
            if (State == TerminalState.Active && m_LocalPlayerInRange)
            {
                m_CamShake.Play(1f);
            }
            else
            {
                m_CamShake.Stop();
            }
        }
    }
}
