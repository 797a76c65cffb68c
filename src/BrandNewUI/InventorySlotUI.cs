/*
 * Shows one inventory entry as a slot: an icon, a stack count, and either a durability bar or a
 * freshness bar, plus selection, hold and swap/place markers. SetItem rebuilds a list of
 * ISlotUIUpdater objects for each new item, and these drive the icon, count and bar until the next
 * SetItem. Left-button drag callbacks and Shift/Ctrl submits from the underlying selectable are
 * re-raised as this slot's own events for the owning controller. OnInit must run before the submit
 * events are relayed, and OnUninit detaches them again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class InventorySlotUI : SelectablePlayerUIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Shown by OnSelect and OnCursorEnter; FadeAllOutlines first hides it on every sibling
        /// slot, so only one slot shows it at a time.
        /// </summary>
        [SerializeField]
        private GameObject m_SelectBorder = null;
        [SerializeField]
        private GameObject m_HoldedBorder = null;
        [SerializeField]
        private GameObject m_SwapButton = null;
        [SerializeField]
        private GameObject m_PlaceButton = null;
        [SerializeField]
        private Image m_ItemIcon = null;
        [SerializeField]
        private Text m_ItemCountText = null;
        /// <summary>
        /// Moved and reparented during drags; ResetItemTransform puts it back under this slot.
        /// </summary>
        [SerializeField]
        private Transform m_ItemTransfrom = null;

        [Header("Durability Fields")]
        [SerializeField]
        private Image m_Durability = null;
        [SerializeField]
        private Image m_DurabilityFill = null;
        [SerializeField]
        private Color m_FullDurabilityColor;
        [SerializeField]
        private Color m_MiddleDurabilityColor;
        [SerializeField]
        private Color m_CriticalDurabilityColor;

        /// <summary>
        /// Optional overlay; OnDeselect resets its fill to zero when it is assigned.
        /// </summary>
        [SerializeField]
        private Image m_Fillable = null;

        [Header("Food state")]
        [SerializeField]
        private GameObject m_FoodStatsRoot = null;
        [SerializeField]
        private GameObject m_FrozenIndicator = null;

        /// <summary>
        /// Rebuilt on every SetItem; previous updaters are terminated before new ones are created.
        /// </summary>
        private readonly List<ISlotUIUpdater> m_SlotUpdaters = new List<ISlotUIUpdater>();

        public event Action<InventorySlotUI, PointerEventData> DragBegan = (a, b) => { };
        public event Action<InventorySlotUI, PointerEventData> Dragged = (a, b) => { };
        public event Action<InventorySlotUI, PointerEventData> DragEnded = (a, b) => { };
        public event Action<InventorySlotUI> ShiftSubmited = a => { };
        public event Action<InventorySlotUI> CtrlSubmited = a => { };

        private Item m_Item;
        /// <summary>
        /// Set only by left-button begin/end drag, so OnDisable can close a drag that the disable
        /// interrupted.
        /// </summary>
        private bool m_IsDraggedNow = false;

        public Transform ItemTransform
        {
            get
            {
                return m_ItemTransfrom;
            }
        }
        public Image Fillable
        {
            get
            {
                return m_Fillable;
            }
        }
        public string ItemId
        {
            get
            {
                // Null when the slot is empty.
                return m_Item != null ? m_Item.id : null;
            }
        }

        protected override void OnInit()
        {
            base.OnInit();

            // Both borders and both buttons start hidden until the controller or a pointer turns
            // them on.
            m_HoldedBorder.SetActive(false);
            m_SelectBorder.SetActive(false);

            ActivateSwapButton(false);
            ActivatePlaceButton(false);

            Selectable.ShiftSubmited += OnSelectableShiftSubmited;
            Selectable.CtrlSubmited += OnSelectableCtrlSubmited;
        }

        protected override void OnUninit()
        {
            base.OnUninit();
            // Detaches from the last item set on the slot, if any.
            if (m_Item != null)
            {
                m_Item.Changed -= OnItemHealthChanged;
                m_Item.Changed -= OnItemFoodStateChanged;
            }

            Selectable.ShiftSubmited -= OnSelectableShiftSubmited;
            Selectable.CtrlSubmited -= OnSelectableCtrlSubmited;
        }

        public void OnDisable()
        {
            // The flag is cleared before the call, so the slot is not treated as dragging even
            // when the new event fails OnEndDrag's pointer check and DragEnded is not raised.
            if (m_IsDraggedNow)
            {
                m_IsDraggedNow = false;
                OnEndDrag(new PointerEventData(EventSystem.current));
            }
        }

        /// <summary>
        /// Order matters: the old updaters are terminated and the view reset before new updaters
        /// are chosen, so nothing from the previous item stays on screen. With a null item the list
        /// stays empty, the icon, count and bar stay hidden, and the final loop does nothing.
        /// </summary>
        public virtual void SetItem(Item item)
        {
            m_Item = item;

            foreach (var updater in m_SlotUpdaters)
            {
                updater.Terminate();
            }
            m_SlotUpdaters.Clear();

            m_ItemIcon.gameObject.SetActive(false);
            m_ItemCountText.gameObject.SetActive(false);

            ResetDurabilityOrFreshnessView();

            if (item != null)
            {
                // Activatable items get their own icon updater in place of the plain one; each
                // non-null item gets exactly one icon updater and one count updater.
                if (item.TryGetComponent<ActivatableItemComponent>(out var activatable))
                {
                    m_SlotUpdaters.Add(new ActivatableSlotUIUpdater(m_ItemIcon));
                }
                else
                {
                    m_SlotUpdaters.Add(new IconSlotUIUpdater(m_ItemIcon));
                }
                m_SlotUpdaters.Add(new CountSlotUIUpdater(m_ItemCountText));

                // Durability wins over spoilage: an item that matches this test and is also
                // Spoilable gets only the durability bar.
                if (item.type == ItemType.Armor
                    || item.type == ItemType.Weapon
                    || item.type == ItemType.Boots
                    || item.id == "HologramTrap"
                    || item.GetComponent<ExplosiveItemComponent>() != null
                    || item.GetComponent<FlashlightItemComponent>() != null)
                {
                    m_SlotUpdaters.Add(new DurabilitySlotUIUpdater(m_ItemIcon, m_Durability.gameObject, m_DurabilityFill, m_FullDurabilityColor, m_MiddleDurabilityColor, m_CriticalDurabilityColor));
                }
                else if (item.ContainsTag(ItemTag.Spoilable))
                {
                    m_SlotUpdaters.Add(new SpoilageSlotUIUpdater(m_FoodStatsRoot, m_ItemIcon, m_Durability.gameObject, m_DurabilityFill, m_FrozenIndicator, m_FullDurabilityColor, m_MiddleDurabilityColor, m_CriticalDurabilityColor));
                }
            }

            foreach (var updater in m_SlotUpdaters)
            {
                updater.Initialize(item);
            }
        }

        /// <summary>
        /// Brings the bar and icon back to a blank white state and hides the bar and food stats;
        /// m_FoodStatsRoot is optional.
        /// </summary>
        private void ResetDurabilityOrFreshnessView()
        {
            m_DurabilityFill.type = Image.Type.Filled;
            m_DurabilityFill.fillAmount = 0;
            m_DurabilityFill.color = Color.white;
            m_ItemIcon.color = Color.white;
            m_Durability.color = Color.white;
            m_Durability.gameObject.SetActive(false);

            if (m_FoodStatsRoot != null)
            {
                m_FoodStatsRoot.SetActive(false);
            }
        }

        private void OnItemHealthChanged(Item item)
        {
            // Bands by health fraction: health 50 of 100 gives 0.5, which is at least 0.33 but
            // below 0.66, so the middle color is used. Below 0.33 the icon also turns red, and a
            // red icon is first reset to white so it recovers once health rises again.
            var durabilityStatus = (float)item.health / item.healthMax;
            if(m_ItemIcon.color == Color.red)
            {
                m_ItemIcon.color = Color.white;
            }
            Color nextColor;
            if (durabilityStatus >= 0.66f)
            {
                nextColor = m_FullDurabilityColor;
            }
            else if(durabilityStatus >= 0.33f)
            {
                nextColor = m_MiddleDurabilityColor;
            }
            else
            {
                nextColor = m_CriticalDurabilityColor;
                m_ItemIcon.color = Color.red;
            }
            m_DurabilityFill.fillAmount = durabilityStatus;
            m_DurabilityFill.color = nextColor;
            // The fill keeps the full band color, while the bar background gets the same color at
            // 0.4 alpha.
            nextColor.a = 0.4f;
            m_Durability.color = nextColor;
        }

        private void OnItemFoodStateChanged(Item item)
        {
            Color newColor;
            // Normal clears any icon tint, Rotten tints the icon with the critical color, and
            // Spoiled leaves the icon as it is. An unknown state uses a fully transparent bar
            // color.
            switch (item.ItemSpoilageState)
            {
                case SpoilageState.Normal:
                    newColor = m_FullDurabilityColor;
                    if(m_ItemIcon.color != Color.white)
                    {
                        m_ItemIcon.color = Color.white;
                    }
                    break;
                case SpoilageState.Spoiled:
                    newColor = m_MiddleDurabilityColor;
                    break;
                case SpoilageState.Rotten:
                    newColor = m_CriticalDurabilityColor;
                    if (m_ItemIcon.color != m_CriticalDurabilityColor)
                    {
                        m_ItemIcon.color = newColor;
                    }
                    break;
                default:
                    newColor = new Color(0, 0, 0, 0);
                    break;
            }
            m_DurabilityFill.fillAmount = item.FreshnessInPercents;
            m_DurabilityFill.color = newColor;
            newColor.a = 0.4f;
            m_Durability.color = newColor;
            m_FrozenIndicator.SetActive(item.ItemFreezingState == FreezingState.Frozen);
        }

        public override void OnSelect()
        {
            FadeAllOutlines();
            m_SelectBorder.SetActive(true);
        }

        public override void OnDeselect()
        {
            m_SelectBorder.SetActive(false);
            if (m_Fillable != null)
            {
                m_Fillable.fillAmount = 0f;
            }
        }

        public override void OnCursorEnter()
        {
            FadeAllOutlines();
            m_SelectBorder.SetActive(true);
        }

        public override void OnCursorExit()
        {
            m_SelectBorder.SetActive(false);
        }

        public override void OnSubmit()
        {
        }

        public void FadeOutline()
        {
            m_SelectBorder.SetActive(false);
        }

        private void FadeAllOutlines()
        {
            // Searches up the hierarchy, so a slot outside an InventoryUIController only shows its
            // own border.
            var inventoryUI = GetComponentInParent<InventoryUIController>();
            if (inventoryUI != null)
            {
                inventoryUI.FadeAllSlotsOutline();
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // pointerId -1 is Unity's left mouse button; other buttons and touches neither start
            // nor report a drag.
            if (eventData.pointerId == -1)
            {
                DragBegan(this, eventData);
                m_IsDraggedNow = true;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.pointerId == -1)
            {
                Dragged(this, eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.pointerId == -1)
            {
                DragEnded(this, eventData);
                m_IsDraggedNow = false;
            }
        }

        private void OnSelectableShiftSubmited(CustomSelectable a)
        {
            ShiftSubmited(this);
        }

        private void OnSelectableCtrlSubmited(CustomSelectable a)
        {
            CtrlSubmited(this);
        }

        public void ActivateSwapButton(bool active)
        {
            m_SwapButton.SetActive(active);
        }

        public void ActivatePlaceButton(bool active)
        {
            m_PlaceButton.SetActive(active);
        }

        /// <summary>
        /// Held slots dim the icon to 0.6 alpha, and releasing restores plain white; in both cases
        /// any tint set by the updaters is replaced.
        /// </summary>
        public void ActivateHoldBorder(bool active)
        {
            m_HoldedBorder.SetActive(active);
            var color = Color.white;
            if (active)
            {
                color.a = 0.6f;
            }
            m_ItemIcon.color = color;
        }

        public void ResetItemTransform()
        {
            // Position is set first; SetParent then keeps that world position by default.
            ItemTransform.position = transform.position;
            ItemTransform.SetParent(transform);
        }
    }
}
