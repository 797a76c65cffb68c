/*
 * Each time the object is enabled, moves the second point of the attached LineRenderer from a z of
 * 0 out to its authored position, interpolating each frame until m_ShowingTime seconds have
 * passed.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class Laser : MonoBehaviour
{
    [SerializeField]
    private float m_ShowingTime = 1;

    private LineRenderer m_Line;
    
    private Vector3 m_TargetPosition;
    private Vector3 m_CurrentPosition;
    private float m_CurrentTime;
    private bool m_NeedLerp;

    private void OnEnable()
    {
        m_NeedLerp = true;
        m_Line = GetComponent<LineRenderer>();
        // The authored point 1 is the target; the start keeps its x and y, and only z is set to 0.
        m_TargetPosition = m_Line.GetPosition(1);
        m_CurrentPosition = new Vector3(m_TargetPosition.x, m_TargetPosition.y, 0);
    }

    private void Update()
    {
        if (!m_NeedLerp)
            return;

        m_CurrentTime += Time.deltaTime;
        // The elapsed time is the Lerp factor, which Vector3.Lerp clamps to 1.
        m_CurrentPosition = Vector3.Lerp(m_CurrentPosition, m_TargetPosition, m_CurrentTime);
        m_Line.SetPosition(1, m_CurrentPosition);

        if (m_CurrentTime >= m_ShowingTime)
        {
            m_NeedLerp = false;
        }
    }
}
