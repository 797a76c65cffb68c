/*
 * Once submitted, shows a fixed submitted sprite and text colour and ignores highlight changes
 * until ResetSubmited restores the default look.
 */
using UnityEngine;

namespace BrandNewUI
{
	public class ChangeSpriteWithTextSubmitableSelectable : ChangeSpriteWithTextSelectable
	{
		[SerializeField] private Sprite m_SubmitedSprite;
		[SerializeField] private Color m_SubmitedColor;

		private bool m_WasSubmited;

		public void ResetSubmited()
		{
			m_WasSubmited = false;
			MainImage.sprite = m_DefaultSprite;
			Text.color = m_DefaultColor;
		}

		public override void Submit()
		{
			base.Submit();
			m_WasSubmited = true;
			MainImage.sprite = m_SubmitedSprite;
			Text.color = m_SubmitedColor;
		}

		protected override void Highlight(bool value)
		{
			// While submitted, hover and selection leave the submitted look in place.
			if (!m_WasSubmited)
				base.Highlight(value);
		}
	}
}
