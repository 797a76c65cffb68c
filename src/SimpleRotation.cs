/*
 * While active, turns m_toRotate each frame by m_angle degrees around an axis given in this
 * object's local space. The pivot is either the renderer bounds center or this object's position.
 * SetActive(true) snaps to the configured start angles, and SetActive(false) restores the rotation
 * recorded in Awake. The angle is applied per frame, not per second, so the speed follows the
 * frame rate.
 */
using UnityEngine;

public class SimpleRotation : MonoBehaviour
{
    private enum RoatationPivotType
    {
        Axis,
        BoundsCenter
    }

    [SerializeField]
    private GameObject m_toRotate = null;

    [SerializeField]
    private float m_angle = 30;

    [SerializeField]
    private RoatationPivotType m_rotationType = RoatationPivotType.BoundsCenter;

    [SerializeField]
    private Vector3 m_rotationAxis = Vector3.right;

    [SerializeField]
    private Vector3 m_startEulerAngles = default(Vector3);

    private Quaternion m_initialLocalRotation = Quaternion.identity;

    private bool m_active = false;


    private void Awake()
    {
        // This is recorded before any SetActive call, so deactivating returns to the authored
        // pose.
        m_initialLocalRotation = m_toRotate.transform.localRotation;
    }

    private Renderer m_Renderer;
    private Renderer renderer
    {
        get
        {
            return m_Renderer ?? (m_Renderer = m_toRotate.GetComponent<Renderer>());
        }
    }

    private Vector3 Center
    {
        get
        {
            switch (m_rotationType)
            {
                case RoatationPivotType.BoundsCenter:
                    return renderer.bounds.center;
                default:
                    // Axis mode pivots on this object's world position, as RotateAround treats
                    // the point as world space.
                    return transform.position;
            }
        }
    }

    private void Update()
    {
        if (m_active == false)
        {
            return;
        }

        // The axis is transformed into world space so that it follows this object's orientation as
        // it moves.
        m_toRotate.transform.RotateAround(Center, transform.TransformVector(m_rotationAxis), m_angle);
    }

    public void SetActive(bool value)
    {
        if (value)
        {
            m_toRotate.transform.localRotation = Quaternion.Euler(m_startEulerAngles);
        }
        else
        {
            m_toRotate.transform.localRotation = m_initialLocalRotation;
        }
        m_active = value;
    }
}
