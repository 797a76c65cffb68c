/*
 * Shows highlight by recolouring m_Graphic between its default and highlighted colours and
 * switching m_Mark on or off. Selection, hover and enabling all go through Highlight, and
 * m_SelectOnHighlight makes hovering also select the button.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class MainScreenButton : CustomSelectable
	{
		[SerializeField] private bool m_SelectOnHighlight;

		[SerializeField] private Graphic m_Graphic;
		[SerializeField] private Color m_DefaultColor;
		[SerializeField] private Color m_HighlightedColor;
		[SerializeField] private Graphic m_Mark;

		public override MaskableGraphic[] Graphics
		{
			get { return base.Graphics.Where(g => g != m_Graphic).ToArray(); }
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// On enable the look follows the current selection state only; interactability is not
			// checked here.
			Highlight(IsSelected);
		}

		public override void OnSelect()
		{
			base.OnSelect();
			Highlight(true);
		}

		public override void OnDeselect()
		{
			base.OnDeselect();
			Highlight(false);
		}

		protected virtual void Highlight(bool value)
		{
			// With no m_Graphic set, Highlight does nothing, and m_Mark is left unchanged too.
			if (m_Graphic == null)
				return;

			m_Graphic.color = value ? m_HighlightedColor : m_DefaultColor;
			m_Mark.enabled = value;
		}

		protected override void OnCursorEnter()
		{
			base.OnCursorEnter();
			if (m_SelectOnHighlight)
				Select(false);

			Highlight(true);
		}

		protected override void OnCursorExit()
		{
			base.OnCursorExit();
			Highlight(false);
		}
	}
}
