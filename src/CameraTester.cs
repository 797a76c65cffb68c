/*
 * Keeps this object above the local player by copying the player's X and Z each LateUpdate while
 * keeping its own height. The player is learned from the TransformTester.LocalPlayerAuthority
 * event, which is subscribed only while the component is enabled.
 */
using UnityEngine;

public class CameraTester : MonoBehaviour
{
    private void OnEnable()
    {
        TransformTester.LocalPlayerAuthority += FindMyPlayer;
    }

    private void OnDisable()
    {
        TransformTester.LocalPlayerAuthority -= FindMyPlayer;
    }

    private Transform m_MyPlayerTransform;

    private void FindMyPlayer(GameObject playerGameObject)
    {
        m_MyPlayerTransform = playerGameObject.transform;
    }

    private void LateUpdate()
    {
        if(m_MyPlayerTransform == null)
            return;

        transform.position = new Vector3(m_MyPlayerTransform.position.x, transform.position.y, m_MyPlayerTransform.position.z);
    }
}
