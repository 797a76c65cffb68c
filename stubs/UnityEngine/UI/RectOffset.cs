// Stand-in for the Unity engine's RectOffset, the padding of a UI layout group.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Bottom;

        public int left
        {
            get => m_Left;
            set => m_Left = value;
        }

        public int right
        {
            get => m_Right;
            set => m_Right = value;
        }

        public int bottom
        {
            get => m_Bottom;
            set => m_Bottom = value;
        }
    }
}
