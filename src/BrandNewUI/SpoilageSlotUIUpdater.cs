/*
 * Draws a food slot's freshness bar, frozen marker and icon tint from an item's spoilage and
 * freezing state, redrawing on every item change through the base class. Initialize runs the base
 * subscription and first draw, then reveals the food stats, the freshness root and the bar.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class SpoilageSlotUIUpdater : SlotUIUpdater
    {
        private GameObject m_FoodStatsRoot;
        private Image m_ItemIcon;
        private GameObject m_FreshnessRoot;
        private Image m_FreshnessFillable;
        private GameObject m_FrozenIndicator;

        private Color m_FullColor;
        private Color m_MiddleColor;
        private Color m_CriticalColor;

        public SpoilageSlotUIUpdater(GameObject foodStatsRoot, Image itemIcon, GameObject freshnessRoot, Image freshnessFillable, GameObject frozenIndicator, Color fullColor, Color middleColor, Color criticalColor)
        {
            m_FoodStatsRoot = foodStatsRoot;
            m_ItemIcon = itemIcon;
            m_FreshnessRoot = freshnessRoot;
            m_FreshnessFillable = freshnessFillable;
            m_FrozenIndicator = frozenIndicator;
            m_FullColor = fullColor;
            m_MiddleColor = middleColor;
            m_CriticalColor = criticalColor;
        }

        public override void Initialize(Item item)
        {
            base.Initialize(item);
            m_FoodStatsRoot.SetActive(true);
            m_FreshnessRoot.SetActive(true);
            m_FreshnessFillable.gameObject.SetActive(true);
        }

        protected override void HandleChange(Item item)
        {
            // Clears a red tint left from an earlier draw before the state picks a new one. States
            // outside the three cases keep the icon white.
            if(m_ItemIcon != null && m_ItemIcon.color == Color.red)
            {
                m_ItemIcon.color = Color.white;
            }
            Color freshnessBarColor;
            switch(item.ItemSpoilageState)
            {
                // Normal and Spoiled keep the icon white. Only Rotten tints it red and uses the
                // critical bar color.
                case SpoilageState.Normal:
                    freshnessBarColor = m_FullColor;
                    m_ItemIcon.color = Color.white;
                    break;
                case SpoilageState.Spoiled:
                    freshnessBarColor = m_MiddleColor;
                    m_ItemIcon.color = Color.white;
                    break;
                case SpoilageState.Rotten:
                    freshnessBarColor = m_CriticalColor;
                    m_ItemIcon.color = Color.red;
                    break;

                default:
                    // Unknown states get a fully transparent bar, which hides it while still
                    // setting its fill.
                    freshnessBarColor = new Color(0f, 0f, 0f, 0f);
                    break;
            }
            if(m_FreshnessFillable != null)
            {
                // Bar length follows FreshnessInPercents directly, whichever color band the state
                // chose.
                m_FreshnessFillable.fillAmount = item.FreshnessInPercents;
                m_FreshnessFillable.color = freshnessBarColor;
            }
            if(m_FrozenIndicator != null)
            {
                // The marker is shown only while the item is Frozen and is hidden for every other
                // freezing state.
                m_FrozenIndicator.SetActive(item.ItemFreezingState == FreezingState.Frozen ? true : false);
            }
        }
    }
}
