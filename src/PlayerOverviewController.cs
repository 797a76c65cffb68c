/*
 * On Awake, adds a PlayerEquipmentCamera to the first camera under the overview object, logging an
 * error and stopping if the object or camera is missing. ActivateOverview shows or hides that
 * object.
 */
using UnityEngine;

public class PlayerOverviewController : MonoBehaviour
{
    [SerializeField] private GameObject playerOverviewObject = null;

    public Transform PlayerOverviewTransform
    {
        get { return playerOverviewObject.transform; }
    }

    void Awake()
    {
        if (playerOverviewObject == null)
        {
            Debug.LogError("playerOverviewObject reference in Null");
            return;
        }

        Camera camera = playerOverviewObject.GetComponentInChildren<Camera>();

        if (camera == null)
        {
            Debug.LogError("Camera not fount in " + playerOverviewObject.name);
            return;
        }

        camera.gameObject.AddComponent<PlayerEquipmentCamera>();
    }

    public void ActivateOverview(bool active)
    {
        playerOverviewObject.SetActive(active);
    }
}
