/*
 * Displays one item slot, and setting Item drives all of its visuals. A null item makes the slot
 * non-interactable, shows the empty background and hides the inner content.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class QuestItemSlot : OutlineSelectable
    {
        [SerializeField] private Image m_Icon;
        [SerializeField] private Image m_Background;
        [SerializeField] private RectTransform m_Inner;
        [SerializeField] private Text m_ItemCount;

        private Item m_Item;

        public Item Item
        {
            get { return m_Item; }
            set
            {
                m_Item = value;

                bool empty = m_Item == null;
                Interactable = !empty;
                m_Background.enabled = empty;
                m_Inner.gameObject.SetActive(!empty);

                // The icon and count are written only for a real item; when the slot is emptied
                // they are left as they were but hidden with m_Inner.
                if (!empty)
                {
                    // global:: is needed because this class's Item property hides the Item type's
                    // name.
                    m_Icon.sprite = global::Item.Icon(m_Item.id);
                    // The count label shows only above 1: a count of 1 hides it, while 3 shows
                    // "3".
                    m_ItemCount.enabled = m_Item.Count > 1;
                    m_ItemCount.text = m_Item.Count.ToString();
                }
            }
        }
    }
}
