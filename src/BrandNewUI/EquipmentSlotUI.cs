/*
 * Inventory slot that holds one equipable item type and shows an empty-placeholder image while no
 * item is set, plus an active mark that callers switch on and off; editor validation logs errors
 * for a badly configured type and slot combination.
 */
using System;
using UnityEngine;

namespace BrandNewUI
{
    public class EquipmentSlotUI : InventorySlotUI
    {
        [SerializeField] private GameObject m_ActiveMark;
        [SerializeField] private GameObject m_EmptyImage;
        [SerializeField] private ItemType m_ItemType;
        [SerializeField] private DoubleSlotType m_SlotType;
        public ItemType ItemType { get => m_ItemType; }
        public DoubleSlotType SlotType { get => m_SlotType; }

        /// <summary>
        /// Every slot starts with its active mark hidden until a caller invokes Activate(true).
        /// </summary>
        protected void Awake()
        {
            Activate(false);
        }

        public override void SetItem(Item item)
        {
            base.SetItem(item);
            // The empty image is optional; when assigned, it is shown exactly when the item passed
            // in is null.
            if(m_EmptyImage != null)
                m_EmptyImage.SetActive(item == null);
        }

        public void Activate(bool active)
        {
            m_ActiveMark.SetActive(active);
        }

        /// <summary>
        /// Runs in the editor when serialized values change; it only logs errors and leaves the
        /// values as they were set.
        /// </summary>
        private void OnValidate()
        {
            // The equipable item types are those from Boots up to but not including Quest,
            // so this relies on the enum's declaration order.
            if ((sbyte)m_ItemType < (sbyte)ItemType.Boots || (sbyte)m_ItemType >= (sbyte)ItemType.Quest)
                Debug.LogError("Type of EquipmentSlotUI MUST be in equipabble range");

            // Weapon and Tool slots must name which of the double slots they represent.
            if (ItemType == ItemType.Weapon && SlotType == DoubleSlotType.None)
                Debug.LogError("SlotType of Weapon's SlotUI CAN'T be None");

            if (ItemType == ItemType.Tool && SlotType == DoubleSlotType.None)
                Debug.LogError("SlotType of Tool's SlotUI CAN'T be None");
        }
    }
}
