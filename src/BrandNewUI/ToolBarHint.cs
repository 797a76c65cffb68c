/*
 * Binds an input action to a toolbar button, and shows the key's hint text only while the keyboard
 * is the current device. Init builds a mapping set that routes the action to OnAction, which opens
 * the toolbar if needed and submits the button. The mapping is registered on enable and
 * unregistered on disable, so the shortcut only works while this hint is active. Submitting the
 * button hides the text until the next device change or re-enable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI {
    public class ToolBarHint : MonoBehaviour {
        [SerializeField]
        InputAction m_Action;
        [SerializeField]
        Text m_HintText;
        [SerializeField]
        CustomSelectable m_Button;
        [SerializeField]
        ToolbarController m_Toolbar;

        MappingController m_MappingController;

        MappingSet m_SubmitMappings;

        public void Init(MappingController mappingController) {
            m_MappingController = mappingController;

            // The set's name includes the action, giving each toolbar hint its own mapping set.
            m_SubmitMappings = new MappingSet("ToolBarButton" + m_Action, new System.Collections.Generic.Dictionary<InputAction, System.Action<InputKeyActionType>>() {
                {
                    m_Action,
                        OnAction
                }
            });

            m_Button.Submited += OnSubmited;
            m_Button.InteractableStateChanged += OnInteractableStateChanged;
            m_MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
            m_HintText.text = m_MappingController.GetHintText(m_Action);
            // Registered here as well as in OnEnable because OnEnable skips registration until the
            // controller has been set. An inactive hint is registered by OnEnable instead.
            if (isActiveAndEnabled) {
                m_MappingController.RegisterMapping(m_SubmitMappings);
            }
            OnCurrentInputDeviceChanged();
        }

        void OnInteractableStateChanged(CustomSelectable selectable, bool active) {
            if (!active) {
                // Only the switch to non-interactable is handled, and it re-applies the
                // keyboard-only rule.
                m_HintText.enabled = m_MappingController.CurrentInputDevice == InputDeviceType.Keyboard;
            }
        }

        void OnDestroy() {
            m_Button.Submited -= OnSubmited;
            m_Button.InteractableStateChanged -= OnInteractableStateChanged;
            if (m_MappingController != null) {
                m_MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
            }
        }

        void OnAction(InputKeyActionType type) {
            // Only the key press acts, so holding or releasing the key doesn't submit again.
            if (type != InputKeyActionType.Down) {
                return;
            }
            // A closed toolbar is toggled open before the button is submitted.
            if (!m_Toolbar.IsActive) {
                m_Toolbar.Toggle();
            }
            m_Button.Submit();
        }

        void OnSubmited(CustomSelectable a) {
            m_HintText.enabled = false;
        }

        void OnEnable() {
            if (m_MappingController != null) {
                // Text and visibility are refreshed on each enable.
                m_HintText.text = m_MappingController.GetHintText(m_Action);
                m_MappingController.RegisterMapping(m_SubmitMappings);
                OnCurrentInputDeviceChanged();
            }
        }

        void OnDisable() {
            if (m_MappingController != null) {
                // The set is unregistered when the hint is disabled, so the shortcut cannot fire
                // while it is hidden.
                m_MappingController.UnregisterMapping(m_SubmitMappings);
            }
        }

        void OnCurrentInputDeviceChanged() {
            m_HintText.enabled = m_MappingController.CurrentInputDevice == InputDeviceType.Keyboard;
        }
    }
}
