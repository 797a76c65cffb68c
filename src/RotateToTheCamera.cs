/*
 * Turns this object the same way as the main camera every frame. The property looks up Camera.main
 * again whenever the cached transform is missing or destroyed, and the identity rotation is used
 * while there is no camera.
 */
using UnityEngine;

public class RotateToTheCamera : MonoBehaviour
{
    private Transform cameraTransform;
    private Transform m_CameraTransform 
    {
        get 
        {
            if (!cameraTransform) 
            {
                Camera mainCamera = Camera.main;
                cameraTransform = mainCamera ? mainCamera.transform : null;
            }
            return cameraTransform;
        }
        set 
        {
            cameraTransform = value;
        }
    }

    private void Start()
    {
        m_CameraTransform = Camera.main ? Camera.main.transform : null;
    }

    private void OnEnable()
    {
        transform.rotation = m_CameraTransform ? m_CameraTransform.rotation : Quaternion.identity;
    }

    void Update()
    {
        transform.rotation = m_CameraTransform ? m_CameraTransform.rotation : Quaternion.identity;
    }
}
