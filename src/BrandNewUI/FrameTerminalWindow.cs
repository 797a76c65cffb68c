/*
 * Shows a terminal object's title and photo. SetObjectUID resolves the TerminalFrame by UID
 * through the locator, then fills the localized title and the image. OnInit only binds the key
 * hints to the mapping controller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class FrameTerminalWindow : PlayerUIBehaviour, IObjectWindow
	{
		[SerializeField] private Text m_Title;
		[SerializeField] private Image m_PhotoImage;

		[SerializeField] private KeyHint[] m_Hints;

		public KeyValueStorage.UID ObjectUID { get; private set; }

		private TerminalFrame m_Terminal;

		/// <summary>
		/// Expects the UID to resolve to a TerminalFrame, because Title and Photo are read without
		/// a null check.
		/// </summary>
		public void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			ObjectUID = objectUID;
			m_Terminal = Locator.ObjectCreator.Get<TerminalFrame>(ObjectUID);
			m_Title.text = m_Terminal.Title.T();
			m_PhotoImage.sprite = m_Terminal.Photo;
		}

		protected override void OnInit()
		{
			foreach (var h in m_Hints)
				h.Init(MappingController);
		}

		protected override void OnUninit()
		{
		}

		protected override void OnUpdate()
		{
		}
	}
}
