/*
 * Runs the options screen: three tabs (video, game, controls), each with a header button, plus an
 * Apply button and a Back path that guards unapplied edits. Init fills the parallel m_Tabs and
 * m_TabsHeaders lists and must run before OnEnable, which subscribes to every option and header
 * and then selects the first tab. The Apply button's Interactable flag doubles as the dirty flag:
 * any option change sets it, and Apply, ResetAllOptions and Init clear it. When Back is pressed
 * with that flag set, a confirm popup opens, and confirming it runs BackAction. ResetAllOptions is
 * appended to BackAction, so leaving always reloads stored values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
    [RequireComponent(typeof(CustomSelectableRoot))]
    [DisallowMultipleComponent]
    public class OptionsMainMenu : MainMenuUIBehaviour
    {
        [SerializeField] private KeyHint[] m_Hints;

        [Header("Option Tabs")]
        [SerializeField] private OptionsVideoTab m_VideoOptions;
        [SerializeField] private OptionsGameTab m_GameOptions;
        [SerializeField] private OptionsControlTab m_ControlsOptions;

        [Header("Buttons")]
        [SerializeField] private CustomSelectable m_ApplyButton;
        [SerializeField] private CustomSelectable m_VideoButton;
        [SerializeField] private CustomSelectable m_GameButton;
        [SerializeField] private CustomSelectable m_ControlsButton;

        /// <summary>
        /// Parallel lists: index i in m_Tabs is the tab whose header is index i in m_TabsHeaders.
        /// Init fills both in video, game, controls order.
        /// </summary>
        private List<OptionsTab> m_Tabs = new List<OptionsTab>();
        private List<ChangeSpriteWithTextSubmitableSelectable> m_TabsHeaders = new List<ChangeSpriteWithTextSubmitableSelectable>();

        private MappingSet m_MainMappings;

        /// <summary>
        /// Starts at -1 so the first assignment of 0 is not swallowed by the setter's equality
        /// check.
        /// </summary>
        private int m_CurrentTabIndex = -1;

        private int CurrentTabIndex
        {
            get { return m_CurrentTabIndex; }
            set
            {
                if (value == m_CurrentTabIndex)
                    return;

                // Wraps rather than clamps, so left and right cycle through the tabs: with three
                // tabs, 2 + 1 = 3 becomes 0 and 0 - 1 = -1 becomes 2.
                if (value >= m_Tabs.Count)
                    m_CurrentTabIndex = 0;
                else if (value < 0)
                    m_CurrentTabIndex = m_Tabs.Count - 1;
                else
                    m_CurrentTabIndex = value;

                // Every tab is hidden and every header unmarked before the chosen pair is shown,
                // so only that tab stays active.
                foreach (var tab in m_Tabs)
                    tab.SetActive(false);

                foreach (var header in m_TabsHeaders)
                    header.ResetSubmited();

                m_Tabs[m_CurrentTabIndex].SetActive(true);
                // The header's Submited handler is detached around this programmatic Submit, so
                // marking the header does not call back into OnHeaderSubmited while the setter is
                // still running. It is re-attached afterwards.
                m_TabsHeaders[m_CurrentTabIndex].Submited -= OnHeaderSubmited;
                m_TabsHeaders[m_CurrentTabIndex].Submit();
                m_TabsHeaders[m_CurrentTabIndex].Submited += OnHeaderSubmited;

                // Re-applies header interactability and gamepad focus after the header was
                // submitted.
                OnCurrentInputDeviceChanged();
            }
        }

        /// <summary>
        /// Builds a new list on each read, joining video, game and controls options in that order.
        /// Callers loop over it to subscribe, apply, load or unsubscribe.
        /// </summary>
        private IEnumerable<Option> AllOptions
        {
            get
            {
                var result = new List<Option>();
                result.AddRange(m_VideoOptions.AllOptions);
                result.AddRange(m_GameOptions.AllOptions);
                result.AddRange(m_ControlsOptions.AllOptions);
                return result;
            }
        }

        public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
        {
            base.Init(mainMenuManager, changeStateAction, backAction);

            foreach (KeyHint hint in m_Hints)
                hint.Init(Root.MappingController);

            // Rotate left/right cycle the tabs and Back goes through OnBack. OnEnable registers
            // this set and OnDisable unregisters it.
            m_MainMappings = new MappingSet("Options_Main", new Dictionary<InputAction, Action<InputKeyActionType>>
            {
                { InputAction.RotateLeft, OnLeft },
                { InputAction.RotateRight, OnRight },
                { InputAction.Back, OnBack }
            });

            // Headers are stored as ChangeSpriteWithTextSubmitableSelectable so the setter can
            // call ResetSubmited and Submit on them. OnHeaderSubmited finds a tab by its header's
            // position in this list.
            m_Tabs.Add(m_VideoOptions); m_TabsHeaders.Add(m_VideoButton as ChangeSpriteWithTextSubmitableSelectable);
            m_Tabs.Add(m_GameOptions); m_TabsHeaders.Add(m_GameButton as ChangeSpriteWithTextSubmitableSelectable);
            m_Tabs.Add(m_ControlsOptions); m_TabsHeaders.Add(m_ControlsButton as ChangeSpriteWithTextSubmitableSelectable);

            m_VideoOptions.Init(Root.MappingController);
            m_GameOptions.Init(Root.MappingController);
            m_ControlsOptions.Init(Root.MappingController);

            // Clears the dirty flag, since nothing has been edited yet.
            m_ApplyButton.Interactable = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (Root.MappingController != null)
            {
                Root.MappingController.RegisterMapping(m_MainMappings);
                Root.MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
            }

            // Submitted before the header handlers are attached below, so this only marks the
            // video header and does not pass through OnHeaderSubmited.
            m_VideoButton.Submit();
            // Appended to BackAction, so leaving the screen also reloads stored values and
            // discards unapplied edits.
            BackAction += ResetAllOptions;
            m_ApplyButton.Submited += OnApplySubmited;
            m_VideoButton.Submited += OnHeaderSubmited;
            m_GameButton.Submited += OnHeaderSubmited;
            m_ControlsButton.Submited += OnHeaderSubmited;

            foreach (Option option in AllOptions)
                option.OnValueChange += Option_OnValueChange;

            // Apply is not reset here, so edits left unapplied when the screen was disabled still
            // count on the next visit. The first tab is selected once Init has added the tabs.
            if (m_Tabs.Count > 0)
                CurrentTabIndex = 0;
            OnCurrentInputDeviceChanged();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (Root.MappingController != null)
            {
                Root.MappingController.UnregisterMapping(m_MainMappings);
                Root.MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
            }

			BackAction -= ResetAllOptions;
			m_ApplyButton.Submited -= OnApplySubmited;
			m_VideoButton.Submited -= OnHeaderSubmited;
			m_GameButton.Submited -= OnHeaderSubmited;
			m_ControlsButton.Submited -= OnHeaderSubmited;

            // Drops a handler left by a Back popup that was never confirmed, so confirming it
            // later does not run BackAction for this disabled screen.
            MainMenuManager.PopUp.Confirmed -= OnCancelPopupConfirmed;

            foreach (Option option in AllOptions)
                option.OnValueChange -= Option_OnValueChange;
		}

		/// <summary>
		/// Any option change marks the screen dirty by enabling Apply.
		/// </summary>
		private void Option_OnValueChange()
		{
			m_ApplyButton.Interactable = true;
		}

		/// <summary>
		/// Applies every option, then clears the dirty flag.
		/// </summary>
		private void OnApplySubmited(CustomSelectable a)
		{
			foreach (Option option in AllOptions)
				option.Apply();
			m_ApplyButton.Interactable = false;
		}

        private void OnHeaderSubmited(CustomSelectable s)
        {
            // IndexOf returns -1 for a selectable that is not one of the headers, and that case is
            // ignored.
            int tabIndex = m_TabsHeaders.IndexOf(s as ChangeSpriteWithTextSubmitableSelectable);
            if (tabIndex != -1)
                CurrentTabIndex = tabIndex;
        }

        private void OnLeft(InputKeyActionType type)
        {
            // Cycling tabs with rotate actions works only on non-keyboard devices and reacts only
            // to the press, not to hold or release. Keyboard users click the headers instead,
            // which OnCurrentInputDeviceChanged makes interactable.
            if(type != InputKeyActionType.Down || Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
                return;

            CurrentTabIndex--;
        }

        private void OnRight(InputKeyActionType type)
        {
            if(type != InputKeyActionType.Down || Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
                return;

            CurrentTabIndex++;
        }

        private void OnBack(InputKeyActionType type)
        {
            if(type != InputKeyActionType.Down)
                return;

            // Unapplied edits exist, so the player is asked before leaving. With none, BackAction
            // runs directly.
            if (m_ApplyButton.Interactable)
            {
                MainMenuManager.ShowPopup(
                    "PopupWindow:Options".T(),
                    "PopupWindow:Options:Positive".T(),
                    null, true);
                // Subscribed per popup and removed again once it is confirmed; any handler left
                // from an unconfirmed popup is dropped first, so repeated Back presses do not stack handlers.
                MainMenuManager.PopUp.Confirmed -= OnCancelPopupConfirmed;
                MainMenuManager.PopUp.Confirmed += OnCancelPopupConfirmed;
            }
            else
                BackAction();
        }

        private void OnCancelPopupConfirmed()
        {
            // Removes itself first, so one confirmation runs BackAction once.
            MainMenuManager.PopUp.Confirmed -= OnCancelPopupConfirmed;
            BackAction();
        }

        /// <summary>
        /// Same dirty check and popup as OnBack, without its key-press filter.
        /// </summary>
        public override void InvokeBackAction()
        {
            if (m_ApplyButton.Interactable)
            {
                MainMenuManager.ShowPopup(
                    "PopupWindow:Options".T(),
                    "PopupWindow:Options:Positive".T(),
                    null, true);
                MainMenuManager.PopUp.Confirmed -= OnCancelPopupConfirmed;
                MainMenuManager.PopUp.Confirmed += OnCancelPopupConfirmed;
            }
            else
                BackAction();
        }

        private void OnCurrentInputDeviceChanged()
        {
            if (Root.MappingController == null)
                return;

            // Headers are clickable only with a keyboard. Other devices switch tabs with rotate
            // left/right.
            m_VideoButton.Interactable = Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard;
            m_GameButton.Interactable = Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard;
            m_ControlsButton.Interactable = Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard;
            
            // On gamepad, focus moves to the root's first selectable.
            if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                Root.SelectFirst();
        }

        /// <summary>
        /// Reloads every option's stored value, dropping edits, then clears the dirty flag.
        /// </summary>
        public void ResetAllOptions()
        {
            foreach(var option in AllOptions)
                option.Load();
			m_ApplyButton.Interactable = false;
		}
    }
}
