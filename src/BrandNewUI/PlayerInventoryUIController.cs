/*
 * Binds the player inventory to its row of slot views. The inventory's active slot drives each
 * slot's active mark. Selecting a slot, or dragging onto one, makes it active, and submitting the
 * already active, non-empty slot uses its item. Key hints are rebuilt whenever bindings change and
 * are hidden while the item hint is open. OnUninit removes the OnInit subscriptions before the
 * base teardown.
 */
using UnityEngine;

namespace BrandNewUI
{
    public class PlayerInventoryUIController : InventoryUIController
    {
        #region Fields
        private PlayerInventory m_PlayerInventory;
        #endregion

        #region Methods
        protected override void OnInit()
        {
            base.OnInit();
            m_PlayerInventory = Player.Inventory;
            m_PlayerInventory.SlotActivated += OnInventorySlotActivated;
            PlayerUIRoot.InventoryRoot.MoveItemSuccessEnded += OnHoldAndDragItemEnded;

            MappingController.KeyBindManager.KeyBindingsUpdated += OnKeyBindingsUpdated;
            MappingController.KeyBindManager.SingleKeyBindingUpdated += OnKeyBindingsUpdated;
        }

        protected override void OnUninit()
        {
            m_PlayerInventory.SlotActivated -= OnInventorySlotActivated;
            PlayerUIRoot.InventoryRoot.MoveItemSuccessEnded -= OnHoldAndDragItemEnded;

            MappingController.KeyBindManager.KeyBindingsUpdated -= OnKeyBindingsUpdated;
            MappingController.KeyBindManager.SingleKeyBindingUpdated -= OnKeyBindingsUpdated;
            base.OnUninit();
        }

        protected override void RegenerateSlots()
        {
            base.RegenerateSlots();
            // Rebuilt slots carry no mark, so the current active slot is reapplied right after.
            OnInventorySlotActivated(m_PlayerInventory.ActiveSlot);
        }

        protected override InventorySlotUI AddSlot()
        {
            var slot = base.AddSlot() as PlayerInventorySlotUI;
            slot.Selectable.Selected += OnSlotSelected;
            slot.Selectable.Submited += OnSlotSubmited;
            // Numbering assumes base.AddSlot has already put the slot in m_Slots. Index 2 becomes
            // number 3 and the Slot3 hint. If the slot were absent, IndexOf would give -1, leading
            // to number 0 and no hint.
            slot.SetSlotNumber(m_Slots.IndexOf(slot) + 1);
            slot.UpdateKeyHint();
            return slot;
        }

        protected override void DeleteSlot(InventorySlotUI slot)
        {
            // Handlers are detached before the base removes the slot, so the removed selectable no
            // longer reaches this controller.
            slot.Selectable.Selected -= OnSlotSelected;
            slot.Selectable.Submited -= OnSlotSubmited;
            base.DeleteSlot(slot);
        }

        private void OnInventorySlotActivated(int slotID)
        {
            // Only the slot at slotID gets the mark. An ID of 12 with 10 slots marks none and logs
            // the error below.
            for(int i = 0; i < m_Slots.Count; i++)
                (m_Slots[i] as PlayerInventorySlotUI).Activate(i == slotID);

            if(slotID >= m_Slots.Count)
                Debug.LogErrorFormat("Slot {0} out of range {1}", slotID, m_Slots.Count);
        }

        private void OnHoldAndDragItemEnded(IInventoryUI controller, InventorySlotUI slot)
        {
            // Ignores drags that end in other inventory views. A drop onto this row activates the
            // target slot just as a selection would.
            if (controller == null || !controller.Equals(this)) return;
            OnSlotSelected((CustomSelectable)slot);
        }

        private void OnSlotSelected(CustomSelectable s)
        {
            m_PlayerInventory.TryTransactionWithSelfSimple(() =>
            {
                // The active slot becomes the selected slot's list position, changed inside the
                // inventory's transaction helper.
                m_PlayerInventory.ActiveSlot = (ushort)m_Slots.IndexOf(s.GetComponent<InventorySlotUI>());
            });
        }

        private void OnSlotSubmited(CustomSelectable s)
        {
            InventorySlotUI slot = s.GetComponent<InventorySlotUI>();
            // An item is used only if the submitted slot is already the active one and holds an
            // item; otherwise submit does nothing here.
            if(m_PlayerInventory.ActiveSlot == m_Slots.IndexOf(slot) && m_PlayerInventory.GetItem(m_Slots.IndexOf(slot)) != null)
            {
                Player.TryTransactionWithSelfSimple(() =>
                {
                    Player.UseItem();
                });
            }
        }

        /// <summary>
        /// A single changed binding still refreshes every slot's hint; the action argument is not
        /// used.
        /// </summary>
        private void OnKeyBindingsUpdated(InputAction a)
        {
            OnKeyBindingsUpdated();
        }

        private void OnKeyBindingsUpdated()
        {
            UpdateSlotKeyHints();
        }

        public void OnInventoryHintOpens(bool opens)
        {
            // Hint visibility is inverted against the flag: opening the item hint fades slot key
            // hints out, and closing it fades them back in.
            foreach(var slot in m_Slots)
            {
                if(slot is PlayerInventorySlotUI)
                {
                    (slot as PlayerInventorySlotUI).ShowKeyHint(!opens);
                }
                else
                {
                    Debug.LogError("Invalid InventorySlot assigned to prefab field in PlayerInventoryUIController");
                }
            }
        }

        public InventorySlotUI GetActivePlayerSlot()
        {
            var id = Player.Inventory.ActiveSlot;
            // Returns null when the active index has no matching slot, such as before the slots
            // are built.
            if(id >= m_Slots.Count)
                return null;

            return m_Slots[id];
        }

        public CustomSelectable GetSlotSelectableByIndex(int index)
        {
            if(index >= m_Slots.Count)
                return null;

            return m_Slots[index].Selectable;
        }

        private void UpdateSlotKeyHints()
        {
            foreach(var slot in m_Slots)
            {
                if(slot is PlayerInventorySlotUI)
                {
                    (slot as PlayerInventorySlotUI).UpdateKeyHint();
                }
                else
                {
                    Debug.LogError("Invalid InventorySlot assigned to prefab field in PlayerInventoryUIController");
                }
            }
        }
        #endregion
    }
}
