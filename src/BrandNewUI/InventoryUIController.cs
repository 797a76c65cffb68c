/*
 * Binds an IInventory, looked up through the object with a given UID, to a set of InventorySlotUI
 * objects, one per inventory entry, in inventory order. Inventory size and slot events keep the
 * slots in step. Each slot's drag and submit events are re-raised with this controller attached.
 * The Auth methods turn a slot into its index and call the inventory's authority operations. The
 * expected order is OnInit (registers with the inventory root and window), then SetObjectUID to
 * bind and build slots; closing the window or uninitializing detaches the inventory events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrandNewUI
{
    public class InventoryUIController : PlayerUIBehaviour, IInventoryUI, IEnumerable<InventorySlotUI>, IObjectWindow
    {
        [SerializeField]
        protected InventorySlotUI m_SlotPrefab = null;
        [SerializeField]
        protected Transform m_SlotsRoot = null;
        public event Action<IInventoryUI, bool> Activated = (a, b) => { };
        public event Action<IInventoryUI, InventorySlotUI, PointerEventData> DragBegan = (a, b, c) => { };
        /// <summary>
        /// Unlike DragBegan and DragEnded, this event does not pass the controller.
        /// </summary>
        public event Action<InventorySlotUI, PointerEventData> Dragged = (a, b) => { };
        public event Action<IInventoryUI, InventorySlotUI, PointerEventData> DragEnded = (a, b, c) => { };
        public event Action<IInventoryUI, InventorySlotUI> ShiftSubmited = (a, b) => { };
        public event Action<IInventoryUI, InventorySlotUI> CtrlSubmited = (a, b) => { };

        protected IInventory Inventory { get; private set; }
        /// <summary>
        /// Index i in this list shows inventory entry i; every Auth and GetItem call depends on
        /// this match.
        /// </summary>
        protected List<InventorySlotUI> m_Slots = new List<InventorySlotUI>();

        public Transform Transform
        {
            get
            {
                return transform;
            }
        }
        public KeyValueStorage.UID UID
        {
            // Uses the model's uid when the inventory has a model, otherwise the inventory's own
            // UID.
            get { return Inventory.Model == null ? Inventory.UID : Inventory.Model.uid; }
        }
        public KeyValueStorage.UID ObjectUID { get; private set; }
        public virtual bool IsInventoryAccessible
        {
            get
            {
                return true;
            }
        }

        private SimpleWindow m_Window;
        protected SimpleWindow Window
        {
            get
            {
                // Looked up lazily and cached; while no SimpleWindow is found, each access
                // searches again.
                if (m_Window == null)
                {
                    m_Window = GetComponent<SimpleWindow>();
                }
                return m_Window;
            }
        }

        public virtual void SetObjectUID(KeyValueStorage.UID objectUID)
        {
            // Calls made before initialization are ignored entirely, so ObjectUID and Inventory
            // remain unchanged.
            if (!Initialized)
            {
                return;
            }
            ObjectUID = objectUID;
            var obj = Locator.ObjectCreator.Get(objectUID);
            var inventory = obj.gameObject.FindInterfaceInGameObject<IInventory>(ComponentHelper.SeekPriority.ChildrenFirst);
            Inventory = inventory;
            // Subscribes on every call; OnWindowClosed and OnUninit are the places that
            // unsubscribe.
            Inventory.SlotChanged += OnInventorySlotChanged;
            Inventory.SizeChanged += OnInventorySizeChanged;

            RegenerateSlots();
        }

        protected virtual void OnWindowOpened()
        {
            Activated(this, true);
        }

        protected virtual void OnWindowClosed()
        {
            Activated(this, false);
            if (Inventory != null)
            {
                Inventory.SlotChanged -= OnInventorySlotChanged;
                Inventory.SizeChanged -= OnInventorySizeChanged;
            }
        }

        protected override void OnInit()
        {
            PlayerUIRoot.InventoryRoot.AddInventory(this);
            if (Window != null)
            {
                Window.Opened += OnWindowOpened;
                Window.Closed += OnWindowClosed;
            }
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnUninit()
        {
            PlayerUIRoot.InventoryRoot.RemoveInventory(this);
            // DeleteSlot destroys each slot but does not remove it from the list, so the list is
            // cleared afterwards.
            foreach (var slot in m_Slots)
            {
                DeleteSlot(slot);
            }
            m_Slots.Clear();
            if (Inventory != null)
            {
                Inventory.SlotChanged -= OnInventorySlotChanged;
                Inventory.SizeChanged -= OnInventorySizeChanged;
            }
            if (Window != null)
            {
                Window.Opened -= OnWindowOpened;
                Window.Closed -= OnWindowClosed;
            }
        }

        protected virtual void RegenerateSlots()
        {
            // Adds or removes only the difference, always at the end: 5 entries and 3 slots give
            // diff 2, so two slots are added; 3 entries and 5 slots give -2, so the last two are
            // destroyed. The loop below then pushes each entry into the slot at the same index.
            int diff = Inventory.ToList().Count - m_Slots.Count;
            for (int i = 0; i < Mathf.Abs(diff); i++)
            {
                if (diff > 0)
                {
                    AddSlot();
                }
                else
                {
                    int slotId = m_Slots.Count - 1;
                    DeleteSlot(m_Slots[slotId]);
                    // DeleteSlot leaves the list alone, so the slot is removed here as well.
                    m_Slots.RemoveAt(slotId);
                }
            }

            int slotIDX = 0;
            foreach (var item in (IEnumerable<Item>)Inventory)
            {
                m_Slots[slotIDX].SetItem(item);
                slotIDX++;
            }

        }

        protected virtual InventorySlotUI AddSlot()
        {
            var slot = Instantiate(m_SlotPrefab, m_SlotsRoot);
            slot.DragBegan += OnSlotDragBegan;
            slot.Dragged += OnSlotDragged;
            slot.DragEnded += OnSlotDragEnded;
            slot.ShiftSubmited += OnSlotShiftSubmited;
            slot.CtrlSubmited += OnSlotCtrlSubmited;
            // Event handlers are attached before Init, so the new slot's relays reach this
            // controller from the start.
            slot.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_Slots.Add(slot);
            return slot;
        }

        protected virtual void DeleteSlot(InventorySlotUI slot)
        {
            slot.DragBegan -= OnSlotDragBegan;
            slot.Dragged -= OnSlotDragged;
            slot.DragEnded -= OnSlotDragEnded;
            slot.ShiftSubmited -= OnSlotShiftSubmited;
            slot.CtrlSubmited -= OnSlotCtrlSubmited;
            Destroy(slot.gameObject);
        }

        private void OnInventorySizeChanged()
        {
            RegenerateSlots();
        }

        protected virtual void OnInventorySlotChanged(int slotID)
        {
            // A slot index the UI does not have, such as 4 with 4 slots, is logged and skipped
            // rather than thrown.
            if (m_Slots.Count <= slotID)
            {
                Debug.LogErrorFormat("Insufficient slots in the UI {0} for inventory slot {1}", m_Slots.Count, slotID);
                return;
            }
            m_Slots[slotID].SetItem(Inventory.GetItem(slotID));
        }

        private void OnSlotDragBegan(InventorySlotUI slot, PointerEventData eventData)
        {
            DragBegan.Invoke(this, slot, eventData);
        }

        private void OnSlotDragged(InventorySlotUI slot, PointerEventData eventData)
        {
            Dragged.Invoke(slot, eventData);
        }

        private void OnSlotDragEnded(InventorySlotUI slot, PointerEventData eventData)
        {
            DragEnded.Invoke(this, slot, eventData);
        }

        private void OnSlotShiftSubmited(InventorySlotUI slot)
        {
            ShiftSubmited.Invoke(this, slot);
        }

        private void OnSlotCtrlSubmited(InventorySlotUI slot)
        {
            CtrlSubmited.Invoke(this, slot);
        }

        public IEnumerator<InventorySlotUI> GetEnumerator()
        {
            return m_Slots.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public Item AuthPopItem(InventorySlotUI slot)
        {
            if(slot == null)
            {
                return null;
            }
            // Removal goes through the inventory only when it reports authority; otherwise null is
            // returned and the slot is left unchanged.
            if (!Inventory.HasAuthority)
            {
                Debug.LogError("Trying Pop Item From UI Without Authority on Inventory");
                return null;
            }
            // An index of -1 means the slot belongs to another controller.
            var slotIdx = m_Slots.IndexOf(slot);
            if (slotIdx < 0)
            {
                Debug.LogError("Inventory doesn't contains this slot");
                return null;
            }
            return Inventory.AuthRemoveFullSlot(slotIdx);
        }

        public int AuthPutItem(Item item)
        {
            if (!Inventory.HasAuthority)
            {
                Debug.LogError("Trying put Item to UI Without Authority on Inventory");
                // Without authority nothing is added, and the item's Count is returned (0 for a
                // null item).
                return item == null ? 0 : (int)item.Count;
            }
            var sheltersOut = new List<int>();
            // Collects the indices of shelter slots that report not accessible. For example, with
            // four slots where slot 2 is such a shelter, the list is {2}, which is passed to the
            // inventory as constraints for the add.
            foreach (var item_in_m_Slots in m_Slots)
            {
                if (item_in_m_Slots is ShelterInventorySlot && !(item_in_m_Slots as ShelterInventorySlot).IsAccessible)
                    sheltersOut.Add(m_Slots.IndexOf(item_in_m_Slots));
            }
            return Inventory.AuthAddWithConstraints(item, sheltersOut);
        }

        public bool AuthPutItem(InventorySlotUI slot, Item item)
        {
            if (slot == null)
            {
                return false;
            }
            if (!Inventory.HasAuthority)
            {
                Debug.LogError("Trying Pop Item From UI Without Authority on Inventory");
                return false;
            }
            // The slot's position in m_Slots is used as the inventory slot index for AuthPut.
            var slotIdx = m_Slots.IndexOf(slot);
            if (slotIdx < 0)
            {
                Debug.LogError("Inventory doesn't contains this slot");
                return false;
            }
            return Inventory.AuthPut(item, slotIdx);
        }

        public Item GetItem(InventorySlotUI slot)
        {
            if (slot == null)
            {
                return null;
            }
            var slotIdx = m_Slots.IndexOf(slot);
            if (slotIdx < 0)
            {
                Debug.LogError("Inventory doesn't contains this slot");
                return null;
            }
            return Inventory.GetItem(slotIdx);
        }

        /// <summary>
        /// Set all slots Interactable
        /// </summary>
        /// <param name="active"></param>
        public void ActivateInteractable(bool active)
        {
            foreach (var slot in m_Slots)
            {
                ActivateInteractable(slot, active);
            }
        }
        /// <summary>
        /// Change Interactable property of slot
        /// </summary>
        /// <param name="slot">slot for change</param>
        /// <param name="active">new Interactable state</param>
        public void ActivateInteractable(InventorySlotUI slot, bool active)
        {
            slot.Interactable = active;
        }
        /// <summary>
        /// Return Interactable of slot
        /// </summary>
        /// <param name="slot">slot in inventory</param>
        /// <param name="item">item to checking</param>
        /// <returns></returns>
        public bool CanPut(InventorySlotUI slot, Item item)
        {
            // The item argument is not read; the result is the slot's Interactable flag alone.
            return slot.Interactable;
        }

        public void FadeAllSlotsOutline()
        {
            // Called by a slot before it shows its own border, so at most one border stays lit.
            foreach (var slot in m_Slots)
            {
                slot.FadeOutline();
            }
        }
    }
}
