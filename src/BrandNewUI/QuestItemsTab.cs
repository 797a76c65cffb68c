/*
 * Fills a fixed set of quest-item slots from the quest system and shows the selected item's name
 * and description. Awake collects the slots from the children of the slots root. OnInit
 * unregisters the root's mappings so input is live only between OnEnable and OnDisable. OnEnable
 * refreshes the slots, clears the texts, selects the first slot, subscribes to item updates and
 * registers mappings. Selecting a slot records its index in WasSelected and fills the texts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class QuestItemsTab : SelectableRootPlayerUIBehaviour
    {
        [SerializeField] private RectTransform m_QuestItemSlotsRoot;
        [SerializeField] private Text m_ItemName;
        [SerializeField] private Text m_ItemDescription;

        private QuestItemSlot[] m_Slots;
        private int m_SelectedSlot;

        private QuestSystem QuestSystem
        {
	        get { return Locator.QuestSystem; }
        }

        private void Awake()
        {
            // Enumerating a RectTransform yields its direct children in hierarchy order. Each
            // child is expected to carry a QuestItemSlot, because GetComponent adds null to the
            // array otherwise.
            m_Slots = m_QuestItemSlotsRoot.OfType<RectTransform>().Select(x => x.GetComponent<QuestItemSlot>())
                .ToArray();
        }

        protected override void OnInit()
        {
            base.OnInit();
            // Runs after base init so that the tab takes input only while it is enabled.
            Root.UnregisterMapping();
        }

        private void OnEnable()
        {
            // Locator is still null before initialization, so an early OnEnable skips setup.
            if (Locator == null)
            {
                return;
            }

            UpdateQuestItems();
            m_ItemName.text = "";
            m_ItemDescription.text = "";

            Root.DeselectCurrent();
            // Slot 0 is selected even if it is empty.
            Root.Select(m_Slots[0], false);

            QuestSystem.OnQuestItemUpdate += OnQuestItemUpdate;
            Root.RegisterMapping();
        }

        private void OnDisable()
        {
            QuestSystem.OnQuestItemUpdate -= OnQuestItemUpdate;
            Root.UnregisterMapping();
        }

        private void OnQuestItemUpdate(string itemId, bool received)
        {
            UpdateQuestItems();

            m_ItemName.text = "";
            m_ItemDescription.text = "";

            Root.DeselectCurrent();
            // If the selected slot lost its item, selection falls back to the last slot in the
            // array. With 3 items in 8 slots and index 2 selected, removing one item leaves slot 2
            // empty, so slot 7 is selected.
            if (!m_Slots[m_SelectedSlot].Interactable)
            {
                Root.Select(m_Slots.Last(), false);
            }
            else
            {
                Root.Select(m_Slots[m_SelectedSlot], false);
            }
        }

        private void UpdateQuestItems()
        {
            // Empties the trailing slots first, then fills from index 0. This expects no more
            // quest items than slots, since qi[i] is written to m_Slots[i].
            var qi = QuestSystem.QuestItems.ToArray();
            for (int i = qi.Length; i < m_Slots.Length; i++)
            {
                m_Slots[i].Item = null;
            }

            for (int i = 0; i < qi.Length; i++)
            {
                m_Slots[i].Item = qi[i];
            }
        }

        private void UpdateQuestItemInfo()
        {
            var item = m_Slots[m_SelectedSlot].Item;
            if (item == null)
            {
                m_ItemName.text = "";
                m_ItemDescription.text = "";
                return;
            }

            m_ItemName.text = Item.Title(item.id, true);
            m_ItemDescription.text = Item.Desc(item.id, false);
        }

        protected override void OnUpdate()
        {
        }

        protected override void WasSelected(CustomSelectable s)
        {
            var qis = s as QuestItemSlot;
            if (qis == null)
            {
                return;
            }

            // Index stored for UpdateQuestItemInfo and for the fallback in OnQuestItemUpdate.
            m_SelectedSlot = System.Array.IndexOf(m_Slots, qis);
            UpdateQuestItemInfo();
        }
    }
}
