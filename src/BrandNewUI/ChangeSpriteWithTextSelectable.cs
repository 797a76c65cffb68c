/*
 * Extends the sprite-swap highlight by also switching Text between the highlighted and default
 * colours each time Highlight runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class ChangeSpriteWithTextSelectable : ChangeSpriteSelectable
	{
		[SerializeField] protected Text Text;
		[SerializeField] private Color m_HighlightedColor;
		[SerializeField] protected Color m_DefaultColor;
		
		protected override void Highlight(bool value)
		{
			base.Highlight(value);
			
			Text.color = value ? m_HighlightedColor : m_DefaultColor;
		}
	}
}
