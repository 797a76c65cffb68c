/*
 * Shows a loading or failure panel. SetType picks the sprite, resets the text and rotation, and
 * shows the key hints only for failures, while Update spins the image in Simple mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI 
{
    public class Loading : MainMenuUIBehaviour 
	{
        public enum Type { Simple, Fail }

        [SerializeField]
        private GameObject m_KeyHintRoot;
        [SerializeField]
        private KeyHint m_BackHint;

        [SerializeField]
        private RectTransform m_LoadingImageRect;
        [SerializeField]
        private Image m_MainImage;
        [SerializeField]
        private Text m_MainText;
        [SerializeField]
        private Sprite m_LoadingSprite;
        [SerializeField]
        private Sprite m_FailSprite;

        private Type m_Type;

        /// <summary>
        /// SetType overwrites the text with the localized loading string, so a custom message must
        /// be set after SetType.
        /// </summary>
        public void SetText(string text) 
		{
            m_MainText.text = text;
		}

        public void SetType(Type type) 
		{
            m_Type = type;
            m_MainText.text = "Interface:Loading".T();
            m_MainImage.sprite = (m_Type == Type.Simple) ? m_LoadingSprite : m_FailSprite;
            m_LoadingImageRect.localRotation = Quaternion.identity;
            m_KeyHintRoot.SetActive(type == Type.Fail);
        }

        public override void Init(MainMenuManager mainMenuManager, System.Action<MenuStateCode> changeStateAction, System.Action backAction) 
		{
            base.Init(mainMenuManager, changeStateAction, backAction);
            m_BackHint.Init(Root.MappingController);
        }

        protected override void OnEnable() 
		{
            // The type is read only when enabling, so a later SetType call does not add or remove
            // the cancel mapping until the next enable.
            if(Root.MappingController != null && m_Type == Type.Fail)
				Root.MappingController.RegisterMapping(CancelMapping);
        }

        protected override void OnDisable() 
		{
            if (Root.MappingController != null)
                Root.MappingController.UnregisterMapping(CancelMapping);
		}

        void Update() 
		{
            if(m_Type != Type.Simple) 
				return;
			
            Vector3 angles = m_LoadingImageRect.localRotation.eulerAngles;
            // Decreases z by 500 degrees per second of frame time; at 60 frames per second that is
            // about 8.3 degrees per frame.
            m_LoadingImageRect.localRotation = Quaternion.Euler(angles.x, angles.y, angles.z - Time.deltaTime * 500f);
		}
	}
}
