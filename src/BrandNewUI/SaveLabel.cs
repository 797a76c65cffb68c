/*
 * Shows one save slot. SetSaveInfo stores a save's info and repaints the slot. A submit on the
 * sibling CustomSelectable is raised again as SaveLabelSubmited carrying this label, once Init has
 * hooked it.
 */
using System;
using KeyValueStorage;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    [RequireComponent(typeof(CustomSelectable))]
    public class SaveLabel : MonoBehaviour
    {
        [SerializeField]
        private Text m_SaveDateText;
        [SerializeField]
        private Image m_SaveBgImage;
        [SerializeField]
        private Color m_DefaultNonactiveColor = new Color(0.5f, 0.5f, 0.5f, 1);

        private CustomSelectable m_Selectable;

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action<SaveLabel> SaveLabelSubmited = (a) => { };

        private CustomSelectable Selectable
        {
            get
            {
                // Fetched once and cached; RequireComponent keeps the component present.
                return m_Selectable == null ? m_Selectable = GetComponent<CustomSelectable>() : m_Selectable;
            }
        }

        public KVSSaveInfo SaveInfo { get; private set; }

        public void Init(Color defaultNonactive)
        {
            m_DefaultNonactiveColor = defaultNonactive;
            Selectable.Submited += OnSubmit;
        }

        public void OnDestroy()
        {
            Selectable.Submited -= OnSubmit;
        }

        public void SetSaveInfo(KVSSaveInfo saveInfo)
        {
            SaveInfo = saveInfo;

            UpdateVisualState();
        }

        private void UpdateVisualState()
        {
            // With either reference unassigned, the slot keeps its look and its interactable
            // state.
            if (m_SaveDateText == null || m_SaveBgImage == null)
                return;

            // An empty slot is greyed, shows "-", and can't be submitted.
            if (SaveInfo == null)
            {
                m_SaveBgImage.color = m_DefaultNonactiveColor;
                m_SaveDateText.text = "-";
                Selectable.Interactable = false;
            }
            else
            {
                m_SaveBgImage.color = new Color(0, 0, 0, 0.65f);
                // Full month name, two-digit day, and 12-hour time with an AM/PM marker, in the
                // current culture.
                m_SaveDateText.text = SaveInfo.LastWriteTime.ToString("MMMM dd, hh:mm tt");
                Selectable.Interactable = true;
            }
        }

        private void OnSubmit(CustomSelectable _s)
        {
            SaveLabelSubmited(this);
        }
    }
}
