/*
 * Shows an item's stack count in a slot label and keeps it current through the base class's change
 * subscription. The label is switched on right after the first refresh.
 */
using UnityEngine.UI;

namespace BrandNewUI
{
    public class CountSlotUIUpdater : SlotUIUpdater
    {
        private Text m_ItemCount;

        public CountSlotUIUpdater(Text itemCount)
        {
            m_ItemCount = itemCount;
        }

        protected override void HandleChange(Item item)
        {
            // Counts of 1 or less, including 0, leave the label empty, so single items show no
            // number.
            if(item.Count > 1)
            {
                m_ItemCount.text = item.Count.ToString();
            }
            else
            {
                m_ItemCount.text = "";
            }
        }

        public override void Initialize(Item item)
        {
            base.Initialize(item);
            m_ItemCount.gameObject.SetActive(true);
        }
    }
}
