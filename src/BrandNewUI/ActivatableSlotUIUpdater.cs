/*
 * Shows an activatable item's on or off icon in a slot, swapping the sprite on each change the
 * base updater reports.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class ActivatableSlotUIUpdater : SlotUIUpdater
	{
		private UnityEngine.UI.Image m_ItemIcon;

		private ActivatableItemComponent m_Activatable;

		public ActivatableSlotUIUpdater(UnityEngine.UI.Image icon)
		{
			m_ItemIcon = icon;
		}

		public override void Initialize(Item item)
		{
			// Cached first so HandleChange, which reads the active state from it, finds it set.
			item.TryGetComponent<ActivatableItemComponent>(out m_Activatable);
			base.Initialize(item);
			m_ItemIcon.gameObject.SetActive(true);
		}

		protected override void HandleChange(Item item)
		{
			ActivatableItemComponent component = item.GetComponent<ActivatableItemComponent>();
			m_ItemIcon.sprite = ((!m_Activatable.IsActive) ? component.IconOff : component.IconOn);
		}
	}
}
