/*
 * Acts as the visual half of a journal tab button. It exposes its Button for click wiring and
 * switches the background between the toggled and untoggled colours; it keeps no state of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class JournalWindowToggle : MonoBehaviour
    {
        [SerializeField] private Image m_Background;
        [SerializeField] private Color m_ToggledColor;
        [SerializeField] private Color m_UntoggledColor;
        [SerializeField] private Button m_Button;

        public Button Button
        {
            get { return m_Button; }
        }

        public void Toggle(bool toggle)
        {
            m_Background.color = toggle ? m_ToggledColor : m_UntoggledColor;
        }
    }
}
