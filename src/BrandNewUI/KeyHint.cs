/*
 * Displays the icon and optional label for one input action, and redraws them when the input
 * device or the UI language changes. It hides itself when the current device doesn't match its
 * showing type. Init subscribes to both events and must be called before the view can draw, since
 * UpdateView reads the mapping controller. The label is either the key's own hint text or the
 * custom m_Hint string run through T(), and either can be upper-cased.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI {
    public class KeyHint : MonoBehaviour {
        [SerializeField]
        [Header("Main Settings")]
        InputAction m_Action;
        [SerializeField]
        ShowingType m_ShowingType;

        [SerializeField]
        Image m_HintIcon;

        [SerializeField]
        [Header("Nullable Settings")]
        bool m_ToUpper;
        [SerializeField]
        string m_Hint;
        [SerializeField]
        Text m_HintText;
        [SerializeField]
        bool m_IsShowKeyHintText;

        MappingController m_MappingController;

        enum ShowingType {
            OnlyKeyboard,
            OnlyGamePad,
            Both
        }

        public void Init(MappingController mappingController) {
            m_MappingController = mappingController;
            m_MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
            LocalizationSystem.GetInstance().LanguageChangedEvent += UpdateView;
            // Draws the view and applies visibility at once instead of waiting for the first
            // device change.
            OnCurrentInputDeviceChanged();
        }
        
        /// <summary>
        /// The base Init draws the view first; SetInputAction then redraws it with the new action.
        /// </summary>
        public void Init(MappingController mappingController, InputAction action) {
            // Init runs first, so the controller is set before SetInputAction redraws.
            Init(mappingController);
            SetInputAction(action);
        }

        public void SetInputAction(InputAction action) {
            m_Action = action;
            UpdateView();
        }

        void OnDestroy() {
            // The controller is checked because Init may never have been called. The language
            // event is unsubscribed either way.
            if (m_MappingController != null) {
                m_MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
            }
            LocalizationSystem.GetInstance().LanguageChangedEvent -= UpdateView;
        }

        void OnCurrentInputDeviceChanged() {
            UpdateView();
            // Shown first so that only a mismatched showing type has to hide it. Both falls
            // through the switch and stays visible.
            gameObject.SetActive(true);
            switch (m_ShowingType) {
                case ShowingType.OnlyKeyboard :
                    if (m_MappingController.CurrentInputDevice != InputDeviceType.Keyboard) {
                        gameObject.SetActive(false);
                    }
                    break;
                case ShowingType.OnlyGamePad :
                    if (m_MappingController.CurrentInputDevice != InputDeviceType.GamePad) {
                        gameObject.SetActive(false);
                    }
                    break;
            }
        }

        void UpdateView() {
            // The icon and the text are each optional, and a missing one is skipped.
            if (m_HintIcon != null) {
                m_HintIcon.sprite = m_MappingController.GetHintIcon(m_Action);
            }

            if (m_HintText != null) {
                if (m_IsShowKeyHintText) {
                    m_HintText.text = m_ToUpper ? m_MappingController.GetHintText(m_Action).ToUpper() : m_MappingController.GetHintText(m_Action);
                }
                else {
                    // With key text off, the fixed m_Hint string is shown instead of anything from
                    // the mapping controller.
                    m_HintText.text = m_ToUpper ? m_Hint.T().ToUpper() : m_Hint.T();
                }
            }
        }
    }
}
