/*
 * A modal confirm prompt. Init must run first: it stores the mapping controller and builds a
 * Back-key mapping. SetData fills in the text, shows the widget and registers that mapping. Either
 * button, or Back, raises Confirmed or Canceled. Close then hides the widget, reselects the
 * remembered selectable and unregisters the mapping.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class ConfirmWidget : MonoBehaviour
    {
        [SerializeField] private KeyHint m_BackHint;
        [SerializeField] private Text m_OkButtonText;
        [SerializeField] private Text m_MainText;
        [SerializeField] private OutlineSelectable m_OkButton;
        [SerializeField] private OutlineSelectable m_CancelButton;

        private MappingController m_MappingController;
        private CustomSelectable m_SelectableToBack;
        private MappingSet m_CancelMappings;

        public event Action Confirmed = () => { };
        public event Action Canceled = () => { };

        public void Init(MappingController mappingController)
        {
            m_MappingController = mappingController;
            m_BackHint.Init(m_MappingController);

            // Back cancels only on key-down; Menu gets an empty handler.
            m_CancelMappings = new MappingSet("ConfirmWidget", new Callbacks()
            {
                {InputAction.Back, t => { if (t == InputKeyActionType.Down) OnCancelButtonSubmited(null); }},
                {InputAction.Menu, a => { }},
            });
        }

        private void Awake()
        {
            // Starts hidden and appears only through SetData.
            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            m_OkButton.Submited += OnOkButtonSubmited;
            m_CancelButton.Submited += OnCancelButtonSubmited;
        }

        private void OnDisable()
        {
            m_OkButton.Submited -= OnOkButtonSubmited;
            m_CancelButton.Submited -= OnCancelButtonSubmited;
            
            // Guarded because the widget can be disabled before Init has set the controller.
            if (m_MappingController != null)
                m_MappingController.UnregisterMapping(m_CancelMappings);
        }

        public void SetData(string mainText, CustomSelectable selectableToBack = null, string okBtnText = null, bool withBackButton = true)
        {
            // Without Init the call does nothing and the widget stays hidden.
            if (m_MappingController == null)
                return;

            m_MainText.text = mainText;

            gameObject.SetActive(true);

            // On a gamepad Cancel gets focus first, so an immediate press cancels rather than
            // confirms.
            if (m_MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                m_CancelButton.Select(false);

			m_SelectableToBack = selectableToBack;
			// When okBtnText is null, the button falls back to "Simple:OK".T().
			m_OkButtonText.text = okBtnText ?? "Simple:OK".T();
			m_BackHint.gameObject.SetActive(withBackButton);

            m_MappingController.RegisterMapping(m_CancelMappings);
        }

        private void OnOkButtonSubmited(CustomSelectable a)
        {
            // Handlers run before Close, so the widget is still active while they execute.
            Confirmed();
            Close();
        }

        private void OnCancelButtonSubmited(CustomSelectable a)
        {
            Canceled();
	        Close();
        }

		public void InvokeBack()
        {
            OnCancelButtonSubmited(null);
        }

	    private void Close()
	    {
			gameObject.SetActive(false);

			// Returns focus to the caller's selectable, then clears it so a later SetData without
			// one does not reuse it.
			if (m_SelectableToBack != null)
				m_SelectableToBack.Select(false);

			m_SelectableToBack = null;

			m_MappingController.UnregisterMapping(m_CancelMappings);
		}
    }
}
