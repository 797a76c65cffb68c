/*
 * Displays one save in the browser list and forwards the row's selection and submission as events
 * that carry that save's info. Init fills the texts, picks the supported or unsupported
 * background, and shows or hides the character icon. It then hooks the row's CustomSelectable, and
 * OnDestroy unhooks it.
 */
using Transport;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    [RequireComponent(typeof(BrowserLineSelectable))]
    [DisallowMultipleComponent]
    public class SaveLine : MonoBehaviour
    {
        private CustomSelectable m_Selectable;

        [SerializeField] private Text m_ServerName;
        [SerializeField] private Text m_Visibility;
        [SerializeField] private Text m_Version;
        [SerializeField] private Text m_Days;
        [SerializeField] private Text m_Progress;
        [SerializeField] private Image m_Character;

        [SerializeField] private PlayerColorStorage m_ColorStorage;

        [SerializeField] private Sprite m_SupportedSprite;
        [SerializeField] private Color m_SupportedColor;

        [SerializeField] private Sprite m_UnsupportedSprite;
        [SerializeField] private Color m_UnsupportedColor;

        private KeyValueStorage.KVSSaveInfo m_SaveInfo;

        public event System.Action<KeyValueStorage.KVSSaveInfo> Selected;
        public event System.Action<KeyValueStorage.KVSSaveInfo> Submited;

        /// <summary>
        /// Looks the component up on first use and caches it, so Init and OnDestroy work with the
        /// same instance.
        /// </summary>
        private CustomSelectable Selectable
        {
            get
            {
                if (m_Selectable != null)
                    return m_Selectable;

                return m_Selectable = GetComponent<CustomSelectable>();
            }
        }

        public bool Supported { get; private set; }

        public void Init(KeyValueStorage.KVSSaveInfo saveInfo, CharacterSelectedInfo myCharInfo)
        {
            Supported = saveInfo.Supported;
            m_SaveInfo = saveInfo;

            m_ServerName.text = saveInfo.ServerName;
            m_Visibility.text = saveInfo.ServerVisibility.ToString();
            m_Days.text = saveInfo.Days.ToString();
            m_Progress.text = $"{saveInfo.Progress}%";

            // Supported saves show a localized label; others show the fixed text "Unsupported".
            m_Version.text = Supported ? "MainMenu:LoadGame:Supported".T() : "Unsupported";

            Image image = GetComponent<Image>();
            image.sprite = Supported ? m_SupportedSprite : m_UnsupportedSprite;
            image.color = Supported ? m_SupportedColor : m_UnsupportedColor;

            // Without a selected character, a warning is logged and the icon is hidden.
            if (myCharInfo != null)
                m_Character.sprite = m_ColorStorage.GetIcon(myCharInfo.Character);
            else
            {
                Debug.LogWarning("Don't have selected character for save " + saveInfo.ToString());
                m_Character.enabled = false;
            }

            Selectable.Selected += OnLineSelected;
            Selectable.Submited += OnLineSubmited;
        }

        private void OnDestroy()
        {
            Selectable.Selected -= OnLineSelected;
            Selectable.Submited -= OnLineSubmited;
        }

        private void OnLineSelected(CustomSelectable a)
        {
            // Passes the save rather than the selectable, so the browser knows which save the row
            // stands for.
            Selected.Invoke(m_SaveInfo);
        }

        private void OnLineSubmited(CustomSelectable a)
        {
            Submited.Invoke(m_SaveInfo);
        }
    }
}
