// Stand-in for Unity's UI: Scrollbar; value and size stay within 0..1 and a change of value runs its
// onValueChanged listeners (UnityEngine.UI).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float m_Value;
        private float m_Size = 0.2f;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get => m_Value;
            set
            {
                var newValue = Mathf.Clamp01(value);
                if (m_Value == newValue)
                    return;
                m_Value = newValue;
                onValueChanged.Invoke(newValue);
            }
        }

        /// <summary>The handle's share of the track.</summary>
        public float size
        {
            get => m_Size;
            set => m_Size = Mathf.Clamp01(value);
        }
    }
}
