/*
 * Shows highlight by swapping MainImage between a default and a highlighted sprite and by
 * switching an optional mark graphic on or off. Selection, cursor hover and enabling all go
 * through the virtual Highlight, which subclasses extend. Losing interactability or being disabled
 * clears the highlight.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class ChangeSpriteSelectable : CustomSelectable
    {
        [SerializeField] private bool m_SelectOnHighlight;

        [SerializeField] protected Image MainImage;
        [SerializeField] protected Sprite m_DefaultSprite;
        [SerializeField] private Sprite m_HighlightedSprite;
        [SerializeField] private Graphic m_Mark;

        /// <summary>
        /// Leaves MainImage out of the graphics list reported by the base class, so only Highlight
        /// changes that image.
        /// </summary>
        public override MaskableGraphic[] Graphics
        {
            get
            {
	            return base.Graphics.Where(g => g != MainImage).ToArray();
            }
        }

		protected override void UpdateGraphics(bool onEnable = false)
		{
			base.UpdateGraphics(onEnable);

			if (!Interactable)
				Highlight(false);
		}
		
        protected override void OnEnable()
        {
            base.OnEnable();

            // On enable the highlight comes back only if the item is already selected and is
            // either interactable or under a root that allows selecting non-interactable items.
            Highlight(IsSelected && (Interactable || Root.SelectNotInteractable));
        }

        private void OnDisable()
        {
            // Disabling runs the full deselect path, which also clears the highlight.
            OnDeselect();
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
            if (MainImage != null)
                MainImage.sprite = value ? m_HighlightedSprite : m_DefaultSprite;

            if (m_Mark != null)
                m_Mark.enabled = value;
        }

	    protected override void OnCursorEnter()
		{
			base.OnCursorEnter();
			// With m_SelectOnHighlight set, hovering also selects the item; the highlight is shown
			// either way.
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
