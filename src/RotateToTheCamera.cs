using UnityEngine;

public class RotateToTheCamera : MonoBehaviour
{
    private Transform cameraTransform;
    private Transform m_CameraTransform 
    {
        get 
        {
            // The camera is looked up again whenever the cached transform is destroyed.
            if (!cameraTransform) 
            {
                cameraTransform = Camera.main.transform;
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
        m_CameraTransform = Camera.main.transform;
    }

    private void OnEnable()
    {
        // Copying the camera rotation keeps the sprite parallel to the view plane. With no camera,
        // it falls back to identity.
        transform.rotation = m_CameraTransform ? m_CameraTransform.rotation : Quaternion.identity;
    }

    void Update()
    {
        transform.rotation = m_CameraTransform ? m_CameraTransform.rotation : Quaternion.identity;
    }
}
