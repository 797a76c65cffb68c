/*
 * Serves as one reusable confirmation dialog. SetPopupData fills the texts and chooses whether the
 * cancel button, the warning and the text field show. The buttons, the Chat key and the Back key
 * then close the dialog through BackAction and raise Confirmed, ConfirmedWithText or Canceled.
 * Each event keeps its handlers across uses, so callers subscribe after opening the dialog and
 * must unsubscribe themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class MainMenuPopUpWindow : MainMenuUIBehaviour
    {
        [SerializeField, Header("UI")] Text m_MainText;
        [SerializeField] Text m_PositiveButtonText;
        [SerializeField] Text m_NegativeButtonText;
        [SerializeField] Text m_WarningText;

        [SerializeField, Header("Control References")] CustomSelectable m_PositiveButton;
        [SerializeField] CustomSelectable m_NegativeButton;
        [SerializeField] EditableSelectable m_EditText;
        [SerializeField] GameObject m_WarningMessage;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action Confirmed = () => { };
        public event Action<string> ConfirmedWithText = (a) => { };
        public event Action Canceled = () => { };

        MappingSet m_ChatMappings;

        public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
        {
            base.Init(mainMenuManager, changeStateAction, backAction);
            m_EditText.Init(Root.MappingController);
            m_ChatMappings = new MappingSet("PopUp_Chat",
                new Dictionary<InputAction, System.Action<InputKeyActionType>>
                {
                    {InputAction.Chat, OnChat },
                    {InputAction.Back, OnBack },
                });
        }

        public void SetPopupData(string mainText,
            string positiveText, string negativeText = null, bool negBtnAvailable = true,
            string warningText = null, string editTextHint = null)
        {
            m_MainText.text = mainText;
            m_PositiveButtonText.text = positiveText;
            m_NegativeButton.gameObject.SetActive(negBtnAvailable);
            // A null negative label falls back to the localized cancel text, even when the button
            // is hidden.
            m_NegativeButtonText.text = negativeText ?? "Simple:Cancel".T();
            m_WarningText.text = warningText;
            // The warning block shows only for a non-null warning; an empty string still shows it.
            m_WarningMessage.gameObject.SetActive(warningText != null);

            // A non-null hint turns the popup into a text prompt: the field is emptied, and its
            // Accepted and BackPressed events are wired to confirm and cancel; OnDisable removes
            // those handlers.
            if (editTextHint != null)
            {
                m_EditText.gameObject.SetActive(true);
                m_EditText.Text = string.Empty;
                m_EditText.Hint = editTextHint;
                m_EditText.Accepted += OnEditTextAccepted;
                m_EditText.BackPressed += OnEditTextBackPressed;
            }
            else
            {
                m_EditText.gameObject.SetActive(false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            m_PositiveButton.Submited += OnPositiveSubmited;
            m_NegativeButton.Submited += OnNegativeSubmited;
            Root.MappingController.RegisterMapping(m_ChatMappings);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            m_PositiveButton.Submited -= OnPositiveSubmited;
            m_NegativeButton.Submited -= OnNegativeSubmited;
            m_EditText.Accepted -= OnEditTextAccepted;
            m_EditText.BackPressed -= OnEditTextBackPressed;
            Root.MappingController.UnregisterMapping(m_ChatMappings);
        }

        private void OnNegativeSubmited(CustomSelectable a)
        {
            BackAction();
            Canceled();
        }

        /// <summary>
        /// Back inside the text field cancels the popup just as the negative button does.
        /// </summary>
        private void OnEditTextBackPressed()
        {
            OnNegativeSubmited(null);
        }

        private void OnEditTextAccepted()
        {
            OnPositiveSubmited(null);
        }

        /// <summary>
        /// BackAction closes the popup before Confirmed is raised, and ConfirmedWithText follows
        /// only when the text field is shown, so a text prompt raises both events.
        /// </summary>
        private void OnPositiveSubmited(CustomSelectable a)
        {
            BackAction();
            Confirmed();
            if (m_EditText.gameObject.activeSelf)
            {
                ConfirmedWithText(m_EditText.Text);
            }
        }

        private void OnChat(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Up) return;
            // Releasing the Chat key selects the text field, then submits it.
            m_EditText.Select(false);
            m_EditText.Submit();
        }

        private void OnBack(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Up) return;

            // Releasing the Back key cancels exactly as the negative button does.
            BackAction();
            Canceled();
        }
    }
}
