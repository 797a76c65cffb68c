/*
 * Drives the tame button for the creature passed to SetCreature. Each update makes the button
 * interactable only while the player is within two units of the creature, then picks the icon
 * sprite and input handling from the current device. On a gamepad it registers an Accept mapping,
 * shows key hints and selects itself; on a keyboard it follows pointer enter and exit. Submitting
 * sends a tame command for the creature's UID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class DomesticateButton : SelectablePlayerUIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image m_MainIcon;
        [SerializeField] private Sprite m_SelectedSprite;
        [SerializeField] private Sprite m_DisabledSprite;
        [SerializeField] private Sprite m_DefaultSprite;
        [SerializeField] private GameObject m_HintsRoot;
        [SerializeField] private KeyHint m_TameHint;

        /// <summary>
        /// Assigned only through SetCreature; OnSubmit reads its UID, so it must be set before the
        /// button is submitted.
        /// </summary>
        private Creature m_Creature;
        private MappingSet m_AcceptMappings;
        /// <summary>
        /// Records whether the mouse is over the button, so the keyboard branch of OnUpdate can
        /// keep the selected sprite.
        /// </summary>
        private bool m_PointerEntered;

        private const float InteractDistance = 2f;
        private const float m_DistanceForShowHint = 15f;

        public void SetCreature(Creature creature)
        {
            m_Creature = creature;
        }

        #region PlayerUIBehaviour

        protected override void OnInit()
        {
            base.OnInit();
            m_TameHint.Init(MappingController);
            // Built once here, but registered or unregistered on every update depending on device
            // and distance, and removed again on uninit.
            m_AcceptMappings = new MappingSet("DomesticateButton", new Dictionary<InputAction, Action<InputKeyActionType>>
            {
                {InputAction.Accept, type =>
                {
                    // Only the key press submits; releases are ignored.
                    if(type == InputKeyActionType.Down)
                        OnSubmit();
                }}
            });
        }

        protected override void OnUninit()
        {
            base.OnUninit();
            MappingController.UnregisterMapping(m_AcceptMappings);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            var gamepad = MappingController.CurrentInputDevice == InputDeviceType.GamePad;
            var keyboard = MappingController.CurrentInputDevice == InputDeviceType.Keyboard;

            if (m_Creature != null && Player != null)
            {
                // Compares squared distance with the squared range, so no square root is taken:
                // 1.5 units away gives 2.25 < 4, interactable; 3 units gives 9, not interactable.
                Interactable = (Player.Position - m_Creature.Position).sqrMagnitude < Math.Pow(InteractDistance, 2);
            }

            if (!Interactable)
                if (!m_MainIcon.sprite.Equals(m_DisabledSprite))
                    m_MainIcon.sprite = m_DisabledSprite;

            if (Interactable && gamepad)
            {
                MappingController.RegisterMapping(m_AcceptMappings);
                m_HintsRoot.SetActive(true);
                if (!m_MainIcon.sprite.Equals(m_SelectedSprite))
                    m_MainIcon.sprite = m_SelectedSprite;
            }
            else
            {
                MappingController.UnregisterMapping(m_AcceptMappings);
                m_HintsRoot.SetActive(false);
            }

            if (Interactable && gamepad && !Selectable.IsSelected)
            {
                Selectable.Select();
            }

            // With keyboard input the default sprite shows unless the cursor covers the
            // selectable, and the next check overrides it with the selected sprite while the
            // pointer is over the button.
            if (Interactable && keyboard && !Selectable.CursorCovered)
                if (!m_MainIcon.sprite.Equals(m_DefaultSprite))
                    m_MainIcon.sprite = m_DefaultSprite;

            if (Interactable && keyboard && m_PointerEntered)
                if (!m_MainIcon.sprite.Equals(m_SelectedSprite))
                    m_MainIcon.sprite = m_SelectedSprite;


        }

        #endregion
        #region SelectablePlayerUIBehaviour

        public override void OnSubmit()
        {
            Player.Creatures.CmdTame(m_Creature.UID);
        }

        public override void OnSelect()
        {
        }

        public override void OnDeselect()
        {
        }

        public override void OnCursorEnter()
        {
        }

        public override void OnCursorExit()
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_PointerEntered = false;
            // Leaving always shows the disabled sprite; on keyboard a later update can restore the
            // default sprite while the button stays interactable.
            if (m_MainIcon.sprite != m_DisabledSprite)
                m_MainIcon.sprite = m_DisabledSprite;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            m_PointerEntered = true;
            if (Interactable)
                if (m_MainIcon.sprite != m_SelectedSprite)
                    m_MainIcon.sprite = m_SelectedSprite;
        }

        #endregion
    }
}
