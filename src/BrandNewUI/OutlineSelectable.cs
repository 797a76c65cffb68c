/*
 * Shows focus with an outline image; OutlineButton is a deprecated alias. Selecting or hovering
 * first hides the outline on every OutlineSelectable under Root and then shows this one, leaving
 * this one's outline as the only one shown among them. Deselecting, cursor exit and losing
 * interactability hide it again, and each change raises OutlineActiveChagned.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	[Obsolete("Use 'OutlineSelectable' instead")]
	public class OutlineButton : OutlineSelectable
	{
	}

	public class OutlineSelectable : CustomSelectable
	{
		[SerializeField] private bool m_SelectOnHighlight;

		[SerializeField] private Image m_OutlineImage;

		public event Action<OutlineSelectable, bool> OutlineActiveChagned = (a, b) => {};

		public void ShowOutline(bool value)
		{
			// Without an outline image nothing changes and no event is raised.
			if (m_OutlineImage == null)
				return;

			m_OutlineImage.enabled = value;
			OutlineActiveChagned(this, value);
		}

		public override MaskableGraphic[] Graphics
		{
			get { return base.Graphics.Where(g => g != m_OutlineImage).ToArray(); }
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			ShowOutline(IsSelected && (Interactable || Root.SelectNotInteractable));
		}

		public override void OnSelect()
		{
			base.OnSelect();
			FadeAllOutlines();
			ShowOutline(true);
		}

		public override void OnDeselect()
		{
			base.OnDeselect();
			ShowOutline(false);
		}

		protected override void OnCursorEnter()
		{
			base.OnCursorEnter();
			if (m_SelectOnHighlight)
				Select(false);

			FadeAllOutlines();
			ShowOutline(true);
		}

		protected override void OnCursorExit()
		{
			base.OnCursorExit();
			ShowOutline(false);
		}

		private void FadeAllOutlines()
		{
			if (Root != null)
			{
				// The type test also matches subclasses, so Toggle and EditableSelectable outlines
				// are hidden too.
				foreach (var selectable in Root.Where(s => s is OutlineSelectable))
				{
					((OutlineSelectable)selectable).ShowOutline(false);
				}
			}
		}
		
		protected override void UpdateGraphics(bool onEnable = false)
		{
			base.UpdateGraphics(onEnable);
			
			// Hides the outline only when it is visible, so losing interactability raises the
			// event only on a real change.
			if (m_OutlineImage != null && m_OutlineImage.enabled && !Interactable)
				ShowOutline(false);
		}
	}
}
