/*
 * Holds a horizontal and vertical input pair, each clamped to the range -1 to 1, and converts it
 * to a Vector2.
 */
using UnityEngine;

namespace BrandNewUI
{
    public class HVInput
    {
        /// <summary>
        /// Values are clamped only when set through the properties. For example, setting 2.5 stores
        /// 1.
        /// </summary>
        public float Horizontal { get { return m_CurrentHorizontal; } set { m_CurrentHorizontal = Mathf.Clamp(value, -1f, 1f); } }
        public float Vertical { get { return m_CurrentVectical; } set { m_CurrentVectical = Mathf.Clamp(value, -1f, 1f); } }

        private float m_MoveSpeed;
        private float m_CurrentHorizontal;
        private float m_CurrentVectical;

        /// <summary>
        /// Both operators read the stored, already-clamped fields, so scaling by v gives at most v
        /// on each axis.
        /// </summary>
        public static implicit operator Vector2(HVInput i)
        {
            return new Vector2(i.m_CurrentHorizontal, i.m_CurrentVectical);
        }

        public static Vector2 operator *(HVInput i, float v)
        {
            return new Vector2(i.m_CurrentHorizontal, i.m_CurrentVectical) * v;
        }

        public void Reset()
        {
            m_CurrentHorizontal = 0;
            m_CurrentVectical = 0;
        }
    }
}
