/*
 * Shows a shelter inventory slot as usable or locked, depending on the level of a building or of
 * its saved data. A slot counts as open when its required level is below the always-open count
 * plus the per-level bonus for each level above the first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class ShelterInventorySlot : InventorySlotUI
	{
		[SerializeField]
		private Image m_LockIcon;
		private IBuilding m_Building;
		private PlayerBuildingData m_Data;
		private int m_RequiredLevel;
		private int m_AlwaysOpened;
		private int m_PerLevel;

		/// <summary>
		/// Without a building or data the slot counts as accessible. For example, alwaysOpened 2,
		/// perLevel 1 and level 3 give 2 + 2 = 4, so required level 3 is open and 4 is locked.
		/// </summary>
		public bool IsAccessible
		{
			get
			{
				if (m_Building != null)
				{
					return m_RequiredLevel < m_AlwaysOpened + (m_Building.Level - 1) * m_PerLevel;
				}
				return m_Data == null || m_RequiredLevel < m_AlwaysOpened + (m_Data.Level - 1) * m_PerLevel;
			}
		}

		/// <summary>
		/// The building must be non-null because its level is read at once. In later checks the
		/// building is used before the data.
		/// </summary>
		public void Init(int requiredLevel, int alwaysOpenedSlots, int addPerLevel, IBuilding building)
		{
			m_RequiredLevel = requiredLevel;
			m_Building = building;
			m_AlwaysOpened = alwaysOpenedSlots;
			m_PerLevel = addPerLevel;
			Activate(m_RequiredLevel < m_AlwaysOpened + (m_Building.Level - 1) * m_PerLevel);
		}

		public void Init(int requiredLevel, int alwaysOpenedSlots, int addPerLevel, PlayerBuildingData data)
		{
			m_RequiredLevel = requiredLevel;
			m_Data = data;
			m_AlwaysOpened = alwaysOpenedSlots;
			m_PerLevel = addPerLevel;
			Activate(m_RequiredLevel < m_AlwaysOpened + (m_Data.Level - 1) * m_PerLevel);
		}

		private void Activate(bool active)
		{
			base.Interactable = active;
			m_LockIcon.gameObject.SetActive(!active);
		}

		/// <summary>
		/// Only a change to interactable is rechecked, so a slot below its level limit is turned
		/// straight back to locked.
		/// </summary>
		protected override void OnInteractableStateChanged(CustomSelectable selectable, bool interactable)
		{
			base.OnInteractableStateChanged(selectable, interactable);
			if (!interactable)
			{
				return;
			}
			if (m_Building != null)
			{
				Activate(m_RequiredLevel < m_AlwaysOpened + (m_Building.Level - 1) * m_PerLevel);
			}
			else if (m_Data != null)
			{
				Activate(m_RequiredLevel < m_AlwaysOpened + (m_Data.Level - 1) * m_PerLevel);
			}
		}
	}
}
