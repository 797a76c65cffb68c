// Stand-in for Unity's UI: InputField, an editable text (UnityEngine.UI). Its text keeps to characterLimit, a change
// runs its onValueChanged listeners, and it holds whether it is focused for typing (one field at a time has the
// keyboard); the start types into the focused field by setting text.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0,
            Password = 7
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = string.Empty;
        private int m_CharacterLimit;
        private int m_CaretSelectPosition;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public ContentType contentType { get; set; }

        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= string.Empty;
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
                    value = value.Substring(0, m_CharacterLimit);
                if (m_Text == value)
                    return;
                m_Text = value;
                m_CaretSelectPosition = Mathf.Min(m_CaretSelectPosition, m_Text.Length);
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>The most characters the text may hold; 0 for no limit.</summary>
        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = Mathf.Max(0, value);
        }

        /// <summary>Where the caret stands in the text.</summary>
        public int caretPosition
        {
            get => m_CaretSelectPosition;
            set => selectionFocusPosition = value;
        }

        /// <summary>The moving end of the selection, which is where the caret stands.</summary>
        public int selectionFocusPosition
        {
            get => m_CaretSelectPosition;
            set => m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        static InputField s_Focused;

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            if (s_Focused != null && s_Focused != this)
                s_Focused.DeactivateInputField();
            isFocused = true;
            s_Focused = this;
        }

        public void DeactivateInputField()
        {
            isFocused = false;
            if (s_Focused == this)
                s_Focused = null;
        }

        /// <summary>Redraws the label; drawing does nothing here.</summary>
        public void ForceLabelUpdate()
        {
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
