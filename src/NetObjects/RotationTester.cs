/*
 * Test component that spins its object every frame about one chosen Euler axis at m_RotationSpeed
 * degrees per second.
 */
using UnityEngine;

namespace NetObjects
{   
    public class RotationTester : MonoBehaviour
    {
        private enum Axis
        {
            X,
            Y,
            Z
        }
        
        [SerializeField] private Axis m_RotationAxis;
        [SerializeField] private float m_RotationSpeed = 10f;

        private void Update()
        {
            var angles = transform.eulerAngles;
            // Scaled by frame time so the speed does not depend on frame rate: 10 degrees per
            // second at 0.02 seconds per frame adds 0.2 degrees.
            float offset = Time.deltaTime * m_RotationSpeed;
            switch (m_RotationAxis)
            {
                case Axis.X:
                    angles.x += offset;
                    break;
                case Axis.Y:
                    angles.y += offset;
                    break;
                case Axis.Z:
                    angles.z += offset;
                    break;
            }

            // The whole Euler vector is applied at once, and the next frame reads it back from the
            // stored rotation.
            transform.eulerAngles = angles;
        }
    }
}
