/*
 * Relocates the player to a point offset from the Vapor-10 tile. After a 0.8 s wait it moves them,
 * clears fall velocity, checks quest triggers and recentres the camera, then after another 0.8 s
 * closes the black screen and reports the teleport.
 */
using System.Collections;
using UnityEngine;


namespace M4Lab
{
    public class ExitTeleportTrigger : Teleport
    {
        protected override IEnumerator TeleportPlayer()
        {
            Vector3 position = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("Vapor-10"));
            position.x += 15f;
            position.y += 1.2f;
            position.z += 12;

            yield return new WaitForSeconds(0.8f);

            m_Player.transform.position = position;
            m_Player.Control.ResetFallVelocity();
            CheckQuestsTriggers();
            BrandNewUI.CameraMovement.instance?.ResetPosition();

            yield return new WaitForSeconds(0.8f);

            m_Player.Windows.CloseOrQueueWindow(BrandNewUI.WindowType.BlackScreen);

            OnTeleportedWithAuthority(m_Player);
        }
    }
}
