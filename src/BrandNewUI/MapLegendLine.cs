/*
 * One selectable legend row showing an object type's icon and text, which can be toggled between
 * shown and hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class MapLegendLine : OutlineSelectable
	{
		private bool m_Hided;
		[SerializeField]
		private Image m_Image;
		[SerializeField]
		private Text m_Text;

		public bool Hided
		{
			get
			{
				return m_Hided;
			}
			// Changes are dropped while the row is not Interactable.
			set
			{
				if (Interactable)
				{
					m_Hided = value;
					UpdateGraphics();
				}
			}
		}

		public MapIconStorage.ObjectIconData Data { get; private set; }

		public void Init(MapIconStorage.ObjectIconData objectData)
		{
			Data = objectData;
			m_Text.text = Data.IconShowedText.T();
			m_Image.sprite = Data.Icon;
		}

		/// <summary>
		/// Only fades the text, to a quarter alpha when false; the GameObject's active state is
		/// left alone.
		/// </summary>
		public void SetActive(bool value)
		{
			m_Text.CrossFadeAlpha(value ? 1f : 0.25f, 0.25f, ignoreTimeScale: true);
		}

		protected override void UpdateGraphics(bool onEnable = false)
		{
			CrossFadeAlpha(m_Hided ? 0.1f : 1f, 0.2f);
		}
	}
}
