/*
 * Runs a two-tab journal with quests and quest items. OnInit initializes the optional selectable
 * root, both tabs and the switch hints. It subscribes to the window's open and close events and
 * builds a mapping set in which Journal closes the window and RotateLeft/RotateRight switch tabs.
 * The set is registered only while the window is open, and every open starts on the Quests tab.
 * Switching a tab activates one tab's GameObject and deactivates the other. That fires the tabs'
 * own OnEnable/OnDisable, which refresh their content and register or unregister their mappings.
 */
using System;
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;

namespace BrandNewUI
{
    public class JournalWindow : PlayerUIBehaviour
    {
        [SerializeField] private QuestsTab m_Quests;
        [SerializeField] private QuestItemsTab m_QuestItems;
        [SerializeField] private JournalWindowToggle m_QuestsButton;
        [SerializeField] private JournalWindowToggle m_QuestItemsButton;
        [SerializeField] private KeyHint m_SwitchLeftHint;
        [SerializeField] private KeyHint m_SwitchRightHint;

        private IWindow m_Window;
        private Tab m_ActiveTab;
        private MappingSet m_Mappings;

        private IWindow Window
        {
            // The assignment inside ?? caches the component on first access.
            get { return m_Window ?? (m_Window = GetComponent<IWindow>()); }
        }

        protected override void OnInit()
        {
            // The CustomSelectableRoot is optional; its Init is skipped if the component is
            // missing.
            var selectableRoot = GetComponent<CustomSelectableRoot>();
            if (selectableRoot != null)
                selectableRoot.Init(MappingController);

            m_Quests.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_QuestItems.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_SwitchLeftHint.Init(MappingController);
            m_SwitchRightHint.Init(MappingController);
            Window.Opened += OnWindowOpened;
            Window.Closed += OnWindowClosed;

            // Left and right each pick a fixed tab instead of cycling, so pressing left while on
            // Quests simply reselects Quests.
            Action<InputKeyActionType> left = type =>
            {
                if (type == InputKeyActionType.Down)
                {
                    SelectTab(Tab.Quests);
                }
            };

            Action<InputKeyActionType> right = type =>
            {
                if (type == InputKeyActionType.Down)
                {
                    SelectTab(Tab.QuestItems);
                }
            };

            // Journal acts on Down only; closing the window then fires OnWindowClosed, which
            // unregisters this set.
            m_Mappings = new MappingSet("JournalWindow", new Dictionary<InputAction, Action<InputKeyActionType>>()
            {
                {
                    InputAction.Journal, t =>
                    {
                        if (t == InputKeyActionType.Down)
                        {
                            Window.Close();
                        }
                    }
                },
                {
                    InputAction.RotateLeft, left
                },
                {
                    InputAction.RotateRight, right
                }
            });
        }

        protected override void OnUninit()
        {
            Window.Opened -= OnWindowOpened;
            Window.Closed -= OnWindowClosed;
        }

        /// <summary>
        /// Mouse clicks on the tab buttons go through the same SelectTab as the rotate keys.
        /// </summary>
        private void Awake()
        {
            m_QuestsButton.Button.onClick.AddListener(() => { SelectTab(Tab.Quests); });
            m_QuestItemsButton.Button.onClick.AddListener(() => { SelectTab(Tab.QuestItems); });
        }

        private void OnWindowOpened()
        {
            MappingController.RegisterMapping(m_Mappings);
            // Registers first, then resets to the Quests tab on every open, whatever tab was shown
            // last.
            SelectTab(Tab.Quests);
        }

        private void OnWindowClosed()
        {
            MappingController.UnregisterMapping(m_Mappings);
        }

        /// <summary>
        /// Both tabs and both buttons are always set, so exactly one tab is active and highlighted
        /// afterwards.
        /// </summary>
        private void SelectTab(Tab tab)
        {
            m_Quests.gameObject.SetActive(tab == Tab.Quests);
            m_QuestsButton.Toggle(tab == Tab.Quests);
            m_QuestItems.gameObject.SetActive(tab == Tab.QuestItems);
            m_QuestItemsButton.Toggle(tab == Tab.QuestItems);
            m_ActiveTab = tab;
        }

        protected override void OnUpdate()
        {
        }

        private enum Tab
        {
            Quests,
            QuestItems,
        }
    }
}
