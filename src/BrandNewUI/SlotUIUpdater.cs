/*
 * Base for slot updaters that follow one item. Initialize stores the item, subscribes HandleChange
 * to its Changed event and draws once. Terminate unsubscribes, so it must come after Initialize.
 */
using UnityEngine;

namespace BrandNewUI
{
    public abstract class SlotUIUpdater : ISlotUIUpdater
    {
        private Item m_Item;

        public virtual void Initialize(Item item)
        {
            m_Item = item;
            m_Item.Changed += HandleChange;
            HandleChange(item);
        }

        public virtual void Terminate()
        {
            m_Item.Changed -= HandleChange;
        }

        protected abstract void HandleChange(Item item);
    }
}
