/*
 * Shows the item's prefab icon in a slot image once, at Initialize. It subscribes to nothing, so
 * Terminate has nothing to undo.
 */
using UnityEngine.UI;

namespace BrandNewUI
{
    public class IconSlotUIUpdater : ISlotUIUpdater
    {
        private Image m_Icon;

        public IconSlotUIUpdater(Image icon)
        {
            m_Icon = icon;
        }

        public void Initialize(Item item)
        {
            m_Icon.gameObject.SetActive(true);
            m_Icon.sprite = item.prefab.Icon;
        }

        public void Terminate()
        {
            
        }
    }
}
