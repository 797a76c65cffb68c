/*
 * Runs an inventory window where the player puts one item into a fetch-quest terminal. Slot 0
 * holds the offered item. SetObjectUID must come before opening, because opening reads the
 * terminal's required category. While open, the terminal's building is locked and the send button
 * is enabled only for an item in slot 0 that the terminal accepts. An item it refuses is sent
 * back, and closing also returns whatever is still in the inventory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Transport;

namespace BrandNewUI
{
    public class FetchQuestWindow : InventoryUIController
    {
        [SerializeField] private OutlineSelectable m_SendButton;
        [SerializeField] private Text m_FirstDialogText;
        [SerializeField] private KeyHint[] m_Hints;

        private FetchQuestItemTaker m_Terminal;

        private Item m_Item = null;

        protected override void OnInit()
        {
            base.OnInit();

            foreach (KeyHint hint in m_Hints)
                hint.Init(MappingController);
        }

        protected override void OnWindowOpened()
        {
            base.OnWindowOpened();

            // Locks the building while this window is open. OnWindowClosed unlocks it.
            if (m_Terminal != null)
                m_Terminal.SendCommand(new LockBuildingCmd() { Locked = true });

            m_FirstDialogText.text = "Interface:Fetch:FirstDialog".T(new Dictionary<string, string>
			{
				{"[username]", Player.PlayerId.ToNickname()},
                {"[item]", m_Terminal.RequiredCategory}
			});

            // Evaluates slot 0 right away so the send button starts in the correct state.
            OnInventorySlotChanged(0);

            m_SendButton.Submited += OnSendSubmited;

            PlayerUIRoot.InventoryRoot.MoveItemStateActivated += OnMoveItemStateActivated;
            PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated += OnMoveItemStateDeactivated;
        }

        protected override void OnWindowClosed()
        {
            base.OnWindowClosed();

            m_SendButton.Submited -= OnSendSubmited;

            if (m_Terminal != null)
                m_Terminal.SendCommand(new LockBuildingCmd() { Locked = false });

            ReturnItem();

            PlayerUIRoot.InventoryRoot.MoveItemStateActivated -= OnMoveItemStateActivated;
            PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated -= OnMoveItemStateDeactivated;
        }

        protected override void OnInventorySlotChanged(int slotID)
        {
            base.OnInventorySlotChanged(slotID);

            // Only slot 0 matters to the quest.
            if (slotID != 0) return;

            Item currentItem = Inventory.GetItem(0);

            // An empty slot disables the send button, and an accepted item enables it. A refused
            // item falls through and is returned.
            if (m_Terminal.CanPutItem(currentItem) || currentItem == null)
            {
                m_SendButton.Interactable = currentItem != null;
                return;
            }

            ReturnItem();
        }

        private void ReturnItem()
        {
            // Returns nothing when there is no inventory or it is empty. Otherwise it sends a
            // remove command for a copy of the first item, with the player as sender.
            if (Inventory == null || !Inventory.Any())
                return;

            var item = Inventory.First();

            if (item != null)
            {
                var data = item.CopyItem();

                m_Terminal.SendCommand(new InvRemoveItemCmd() { Item = data, Sender = Player.UID });
            }
        }

        public override void SetObjectUID(KeyValueStorage.UID objectUID)
        {
            // Resolves the terminal after base setup. Every other method here uses it.
            base.SetObjectUID(objectUID);

            m_Terminal = Locator.ObjectCreator.Get<FetchQuestItemTaker>(objectUID);
        }

        private void OnSendSubmited(CustomSelectable a)
        {
            var item = Inventory.First();

            if (item != null)
            {
                // Sends the take command for the item in the slot, then closes the window.
                m_Terminal.SendCommand(new FetchQuestTakeItemCmd());
                Window.Close();
            }
        }

        private void OnMoveItemStateDeactivated()
        {
            // When dragging ends, interaction is restored and the slot is re-checked.
            ActivateInteractable(true);

            OnInventorySlotChanged(0);
        }

        private void OnMoveItemStateActivated(Item item)
        {
            m_Item = item;

            // While an item is being dragged, the window is interactable only if the terminal
            // would accept that item.
            ActivateInteractable(m_Terminal.CanPutItem(item));
        }
    }
}
