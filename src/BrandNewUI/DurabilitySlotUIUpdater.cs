/*
 * Fills and tints a slot's durability bar from an item's health ratio, and turns the icon red when
 * the item is nearly broken. The base class subscribes HandleChange to the item and runs it once,
 * and only then does Initialize reveal the bar objects.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class DurabilitySlotUIUpdater : SlotUIUpdater
    {
        private Image m_Icon;
        private GameObject m_DurabilityRoot;
        private Image m_DurabilityFillable;

        private Color m_FullColor;
        private Color m_MiddleColor;
        private Color m_CriticalColor;

        public DurabilitySlotUIUpdater(Image icon, GameObject durabilityRoot, Image durabilityFillable, Color fullColor, Color middleColor, Color criticalColor)
        {
            m_Icon = icon;
            m_DurabilityRoot = durabilityRoot;
            m_DurabilityFillable = durabilityFillable;
            m_FullColor = fullColor;
            m_MiddleColor = middleColor;
            m_CriticalColor = criticalColor;
        }

        public override void Initialize(Item item)
        {
            base.Initialize(item);
            m_DurabilityRoot.SetActive(true);
            m_DurabilityFillable.gameObject.SetActive(true);
        }

        protected override void HandleChange(Item item)
        {
            // Ratio of health to maximum. For example, 50 of 100 gives 0.5, which fills half the
            // bar and picks the middle color.
            var durabilityInPercents = (float)item.health / item.healthMax;
            Color durabilityColor;

            // The bands are: 0.66 and up is full, 0.33 up to 0.66 is middle, and below 0.33 is
            // critical. Critical is the only band that reddens the icon, so 30 of 100 shows red.
            if(durabilityInPercents >= 0.66f)
            {
                durabilityColor = m_FullColor;
                m_Icon.color = Color.white;
            }
            else if(durabilityInPercents >= 0.33f)
            {
                durabilityColor = m_MiddleColor;
                m_Icon.color = Color.white;
            }
            else
            {
                durabilityColor = m_CriticalColor;
                m_Icon.color = Color.red;
            }
            m_DurabilityFillable.fillAmount = durabilityInPercents;
            m_DurabilityFillable.color = durabilityColor;
            durabilityColor.a = 0.4f;
        }
    }
}
