/*
 * Drives a three-tab options screen inside a pause menu. Init stores the mapping controller,
 * confirm widget and pause root, then fills parallel tab and header lists in video, game, controls
 * order. OnEnable registers input mappings and handlers and selects the first tab, and OnDisable
 * removes them. Any option value change enables Apply, which applies every option. Backing out
 * with unapplied changes opens a confirm popup, while confirming it or backing out with nothing
 * pending raises Canceled, which reloads all options while enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
	public class OptionsPauseMenu : MonoBehaviour
	{
		[SerializeField]
		private KeyHint[] m_Hints;

		[SerializeField]
		private GameObject m_MainContent;

		[Header("Option Tabs")]
		[SerializeField]
		private OptionsVideoTab m_VideoOptions;

		[SerializeField]
		private OptionsGameTab m_GameOptions;

		[SerializeField]
		private OptionsControlTab m_ControlsOptions;

		[Header("Buttons")]
		[SerializeField]
		private CustomSelectable m_ApplyButton;

		[SerializeField]
		private CustomSelectable m_VideoButton;

		[SerializeField]
		private CustomSelectable m_GameButton;

		[SerializeField]
		private CustomSelectable m_ControlsButton;

		private MappingSet m_MainMappings;

		private MappingController m_MappingController;

		private ConfirmWidget m_ConfirmWidget;

		private CustomSelectableRoot m_PauseRoot;

		/// <summary>
		/// Kept parallel with m_TabsHeaders: index i in both lists refers to the same tab, so Init
		/// must add tab and header together.
		/// </summary>
		private List<OptionsTab> m_Tabs = new List<OptionsTab>();

		/// <summary>
		/// Filled with an `as` cast, so a button of another type becomes a null entry that IndexOf
		/// can still match.
		/// </summary>
		private List<ChangeSpriteWithTextSubmitableSelectable> m_TabsHeaders = new List<ChangeSpriteWithTextSubmitableSelectable>();

		/// <summary>
		/// Starting at -1 means the first assignment of 0 is not skipped by the setter's equality
		/// check.
		/// </summary>
		private int m_CurrentTabIndex = -1;

		/// <summary>
		/// Out-of-range values wrap around. With 3 tabs, 3 becomes 0 and -1 becomes 2. Every change
		/// hides all tabs and resets all headers before showing the chosen one.
		/// </summary>
		private int CurrentTabIndex {
			get {
				return m_CurrentTabIndex;
			}
			set {
				if (value == m_CurrentTabIndex) {
					return;
				}
				if (value >= m_Tabs.Count) {
					m_CurrentTabIndex = 0;
				}
				else if (value < 0) {
					m_CurrentTabIndex = m_Tabs.Count - 1;
				}
				else {
					m_CurrentTabIndex = value;
				}
				foreach (OptionsTab tab in m_Tabs) {
					tab.SetActive(false);
				}
				foreach (ChangeSpriteWithTextSubmitableSelectable tabHeader in m_TabsHeaders) {
					tabHeader.ResetSubmited();
				}
				m_Tabs[m_CurrentTabIndex].SetActive(true);
				// The handler is detached around Submit so that, if Submit raises Submited,
				// OnHeaderSubmited does not re-enter this setter. It is attached again afterwards.
				m_TabsHeaders[m_CurrentTabIndex].Submited -= new System.Action<CustomSelectable>(OnHeaderSubmited);
				m_TabsHeaders[m_CurrentTabIndex].Submit();
				m_TabsHeaders[m_CurrentTabIndex].Submited += new System.Action<CustomSelectable>(OnHeaderSubmited);
				OnCurrentInputDeviceChanged();
			}
		}

		/// <summary>
		/// Builds a new list on each read. OnEnable and OnDisable enumerate it separately, so their
		/// subscriptions match only if the tabs' option sets do not change in between.
		/// </summary>
		private IEnumerable<Option> AllOptions {
			get {
				List<Option> list = new List<Option>();
				list.AddRange(m_VideoOptions.AllOptions);
				list.AddRange(m_GameOptions.AllOptions);
				list.AddRange(m_ControlsOptions.AllOptions);
				return list;
			}
		}

		/// <summary>
		/// The empty initial handler lets Canceled() be invoked without a null check.
		/// </summary>
		public event System.Action Canceled = () => { };

		public void Init(MappingController controller, ConfirmWidget confirmWidget, CustomSelectableRoot pauseRoot)
		{
			m_MappingController = controller;
			m_ConfirmWidget = confirmWidget;
			m_PauseRoot = pauseRoot;
			KeyHint[] hints = m_Hints;
			foreach (KeyHint keyHint in hints) {
				keyHint.Init(m_MappingController);
			}
			m_MainMappings = new MappingSet("Options_Main", new Dictionary<InputAction, System.Action<InputKeyActionType>> {
				{
					InputAction.RotateLeft,
					OnLeft
				},
				{
					InputAction.RotateRight,
					OnRight
				},
				{
					InputAction.Back,
					OnBack
				}
			});
			m_Tabs.Add(m_VideoOptions);
			m_TabsHeaders.Add(m_VideoButton as ChangeSpriteWithTextSubmitableSelectable);
			m_Tabs.Add(m_GameOptions);
			m_TabsHeaders.Add(m_GameButton as ChangeSpriteWithTextSubmitableSelectable);
			m_Tabs.Add(m_ControlsOptions);
			m_TabsHeaders.Add(m_ControlsButton as ChangeSpriteWithTextSubmitableSelectable);
			m_VideoOptions.Init(m_MappingController);
			m_GameOptions.Init(m_MappingController);
			m_ControlsOptions.Init(m_MappingController);
			// Apply stays disabled until some option reports a value change.
			m_ApplyButton.Interactable = false;
		}

		protected void OnEnable()
		{
			// OnEnable can run before Init has stored a controller, so mapping registration is
			// skipped in that case.
			if (m_MappingController != null) {
				m_MappingController.RegisterMapping(m_MainMappings);
				m_MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
			}
			m_VideoButton.Submit();
			Canceled += ResetAllOptions;
			m_ApplyButton.Submited += OnApplySubmited;
			m_VideoButton.Submited += OnHeaderSubmited;
			m_GameButton.Submited += OnHeaderSubmited;
			m_ControlsButton.Submited += OnHeaderSubmited;
			foreach (Option allOption in AllOptions) {
				allOption.OnValueChange += Option_OnValueChange;
			}
			// Runs after the header handlers are attached, and selects the first tab on every
			// enable once Init has added the tabs.
			if (m_Tabs.Count > 0) {
				CurrentTabIndex = 0;
			}
			OnCurrentInputDeviceChanged();
		}

		protected void OnDisable()
		{
			if (m_MappingController != null) {
				m_MappingController.UnregisterMapping(m_MainMappings);
				m_MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
			}
			Canceled -= ResetAllOptions;
			m_ApplyButton.Submited -= OnApplySubmited;
			m_VideoButton.Submited -= OnHeaderSubmited;
			m_GameButton.Submited -= OnHeaderSubmited;
			m_ControlsButton.Submited -= OnHeaderSubmited;
			// Clears popup handlers in case the menu is disabled while the confirm popup is still
			// open. Removing an unattached delegate does nothing.
			m_ConfirmWidget.Confirmed -= OnCancelPopupConfirmed;
			m_ConfirmWidget.Canceled -= OnCancelPopupCanceled;
			foreach (Option allOption in AllOptions) {
				allOption.OnValueChange -= Option_OnValueChange;
			}
		}

		private void Option_OnValueChange()
		{
			m_ApplyButton.Interactable = true;
		}

		private void OnApplySubmited(CustomSelectable a)
		{
			foreach (Option allOption in AllOptions) {
				allOption.Apply();
			}
			m_ApplyButton.Interactable = false;
		}

		private void OnHeaderSubmited(CustomSelectable s)
		{
			int num = m_TabsHeaders.IndexOf(s as ChangeSpriteWithTextSubmitableSelectable);
			// IndexOf gives -1 for a selectable that is not a tab header, and such calls are
			// ignored.
			if (num != -1) {
				CurrentTabIndex = num;
			}
		}

		private void OnLeft(InputKeyActionType type)
		{
			// Only the zero value of the key action type is handled. Keyboard-style tab cycling is
			// also ignored while a gamepad is the current device.
			if (type != 0 || m_MappingController.CurrentInputDevice == InputDeviceType.GamePad) {
				return;
			}
			CurrentTabIndex--;
		}

		private void OnRight(InputKeyActionType type)
		{
			if (type != 0 || m_MappingController.CurrentInputDevice == InputDeviceType.GamePad) {
				return;
			}
			CurrentTabIndex++;
		}

		private void OnBack(InputKeyActionType type)
		{
			if (type != 0) {
				return;
			}
			// There are three cases: an open popup is closed, pending changes prompt for
			// confirmation, and otherwise the menu cancels at once.
			if (m_ConfirmWidget.gameObject.activeSelf) {
				OnCancelPopupCanceled();
			}
			else if (m_ApplyButton.Interactable) {
				m_MainContent.SetActive(false);
				m_ConfirmWidget.gameObject.SetActive(true);
				m_ConfirmWidget.SetData("PopupWindow:Options".T(), null, "PopupWindow:Options:Positive".T());
				m_ConfirmWidget.Confirmed += OnCancelPopupConfirmed;
				m_ConfirmWidget.Canceled += OnCancelPopupCanceled;
			}
			else {
				Canceled();
			}
		}

		private void OnCancelPopupConfirmed()
		{
			// Restores the main content and detaches the popup handlers before raising Canceled.
			OnCancelPopupCanceled();
			Canceled();
		}

		private void OnCancelPopupCanceled()
		{
			m_MainContent.SetActive(true);
			m_ConfirmWidget.gameObject.SetActive(false);
			m_ConfirmWidget.Canceled -= OnCancelPopupCanceled;
			m_ConfirmWidget.Confirmed -= OnCancelPopupConfirmed;
		}

		public void InvokeBackAction()
		{
			OnBack(InputKeyActionType.Down);
		}

		private void OnCurrentInputDeviceChanged()
		{
			if (m_MappingController == null) {
				return;
			}
			// Header buttons can only be clicked with a keyboard. On a gamepad, selection moves to
			// the pause root's first selectable instead.
			m_VideoButton.Interactable = (m_MappingController.CurrentInputDevice == InputDeviceType.Keyboard);
			m_GameButton.Interactable = (m_MappingController.CurrentInputDevice == InputDeviceType.Keyboard);
			m_ControlsButton.Interactable = (m_MappingController.CurrentInputDevice == InputDeviceType.Keyboard);
			if (m_MappingController.CurrentInputDevice == InputDeviceType.GamePad) {
				m_PauseRoot.SelectFirst(null);
			}
		}

		public void ResetAllOptions()
		{
			foreach (Option allOption in AllOptions) {
				// Load reverts each option, so nothing is pending afterwards and Apply is disabled
				// again.
				allOption.Load();
			}
			m_ApplyButton.Interactable = false;
		}
	}
}
