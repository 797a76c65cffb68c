/*
 * Hosts three server-list tabs and joins the selected match. Tab headers, and the RotateLeft and
 * RotateRight actions on a gamepad, switch tabs through CurrentTabIndex, which wraps around and
 * shows only the chosen tab. Tabs report selection and submission through events. The selected
 * match enables the join button, and a password-protected match opens a popup whose confirmation
 * is checked against the match's password before MainMenuManager.JoinLobby runs. Init must run
 * before OnEnable subscribes the handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace BrandNewUI
{
	[DisallowMultipleComponent, RequireComponent(typeof(CustomSelectableRoot))]
	public class ServerBrowser : MainMenuUIBehaviour
	{
		[SerializeField]
		private KeyHint[] m_Hints;
		[SerializeField]
		private Text m_MainTitle;

		[Header("Tabs"), SerializeField]
		private FindServer m_FindServer;
		[SerializeField]
		private RecentServers m_RecentServers;
		[SerializeField]
		private JoinFriends m_JoinFriends;
		/// <summary>
		/// Tabs and headers are parallel lists: the same index refers to a tab and its header, in
		/// the order Init adds them.
		/// </summary>
		private List<ServerTab> m_Tabs = new List<ServerTab>();
		private List<ChangeSpriteWithTextSubmitableSelectable> m_TabsHeaders = new List<ChangeSpriteWithTextSubmitableSelectable>();
		/// <summary>
		/// Starts at -1 so that the first assignment of 0 in OnEnable passes the equality check and
		/// activates a tab.
		/// </summary>
		private int m_CurrentTabIndex = -1;

		[Header("Buttons"), SerializeField]
		private CustomSelectable m_FindServerButton;
		[SerializeField]
		private CustomSelectable m_RecentServersButton;
		[SerializeField]
		private CustomSelectable m_JoinFriendsButton;
		[SerializeField]
		private OutlineSelectable m_JoinGameButton;

		/// <summary>
		/// Holds the match while the password popup is open, so a selection changed meanwhile does
		/// not alter which match is checked and joined.
		/// </summary>
		private Transport.IMatchInfoSnapshot m_CashedPopUpMatchInfo;

		private Transport.IMatchInfoSnapshot m_MatchInfo;
		private Transport.IMatchInfoSnapshot MatchInfo
		{
			get { return m_MatchInfo; }
			// The join button is interactable exactly when a match is selected.
			set
			{
				m_MatchInfo = value;
				m_JoinGameButton.Interactable = value != null;
			}
		}

		private int CurrentTabIndex
		{
			get { return m_CurrentTabIndex; }
			// Wraps around: with three tabs, 3 becomes 0 and -1 becomes 2.
			set
			{
				if (value == m_CurrentTabIndex) return;

				if (value >= m_Tabs.Count) m_CurrentTabIndex = 0;
				else if (value < 0) m_CurrentTabIndex = m_Tabs.Count - 1;
				else m_CurrentTabIndex = value;

				foreach (var tab in m_Tabs) tab.SetActive(false);
				foreach (var header in m_TabsHeaders) header.ResetSubmited();

				m_MainTitle.text = m_Tabs[m_CurrentTabIndex].Title;

				m_Tabs[m_CurrentTabIndex].SetActive(true);
				// The handler is detached while the header is submitted from code, so Submit does
				// not call back into OnHeaderSubmited and set the index again.
				m_TabsHeaders[m_CurrentTabIndex].Submited -= OnHeaderSubmited;
				m_TabsHeaders[m_CurrentTabIndex].Submit();
				m_TabsHeaders[m_CurrentTabIndex].Submited += OnHeaderSubmited;

				// Refreshes header interactability and gamepad selection for the newly shown tab.
				OnCurrentInputDeviceChanged();
			}
		}

		#region Mappings
		private MappingSet m_MainMappings;
		#endregion

		/// <summary>
		/// The order of the Add calls fixes the tab indices: find server 0, recent servers 1, join
		/// friends 2.
		/// </summary>
		public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
		{
			base.Init(mainMenuManager, changeStateAction, backAction);

			m_JoinGameButton.Interactable = false;

			foreach (var hint in m_Hints) hint.Init(Root.MappingController);

			m_MainMappings = new MappingSet("ServerBrowser_Main", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{InputAction.RotateLeft, OnLeft},
				{InputAction.RotateRight, OnRight},
			});

			m_FindServer.Init(Root.MappingController, MainMenuManager);
			m_RecentServers.Init(Root.MappingController, MainMenuManager);
			m_JoinFriends.Init(Root.MappingController, MainMenuManager);

			m_Tabs.Add(m_FindServer);
			m_TabsHeaders.Add(m_FindServerButton as ChangeSpriteWithTextSubmitableSelectable);

			m_Tabs.Add(m_RecentServers);
			m_TabsHeaders.Add(m_RecentServersButton as ChangeSpriteWithTextSubmitableSelectable);

			m_Tabs.Add(m_JoinFriends);
			m_TabsHeaders.Add(m_JoinFriendsButton as ChangeSpriteWithTextSubmitableSelectable);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (Root.MappingController != null)
			{
				Root.MappingController.RegisterMapping(m_MainMappings);
				Root.MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
			}

			m_JoinGameButton.Submited += OnJoinGameSubmited;

			m_FindServerButton.Submited += OnHeaderSubmited;
			m_RecentServersButton.Submited += OnHeaderSubmited;
			m_JoinFriendsButton.Submited += OnHeaderSubmited;

			m_FindServer.ServerSelected += OnServerSelected;
			m_FindServer.ServerSubmited += OnServerSubmited;

			m_RecentServers.ServerSelected += OnServerSelected;
			m_RecentServers.ServerSubmited += OnServerSubmited;

			m_JoinFriends.ServerSelected += OnServerSelected;
			m_JoinFriends.ServerSubmited += OnServerSubmited;

			// Set last, after all handlers are attached, so the first tab activates with its
			// events wired.
			CurrentTabIndex = 0;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			if (Root.MappingController != null)
			{
				Root.MappingController.UnregisterMapping(m_MainMappings);
				Root.MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
			}

			m_JoinGameButton.Submited -= OnJoinGameSubmited;

			m_FindServerButton.Submited -= OnHeaderSubmited;
			m_RecentServersButton.Submited -= OnHeaderSubmited;
			m_JoinFriendsButton.Submited -= OnHeaderSubmited;

			m_FindServer.ServerSelected -= OnServerSelected;
			m_FindServer.ServerSubmited -= OnServerSubmited;

			m_RecentServers.ServerSelected -= OnServerSelected;
			m_RecentServers.ServerSubmited -= OnServerSubmited;

			m_JoinFriends.ServerSelected -= OnServerSelected;
			m_JoinFriends.ServerSubmited -= OnServerSubmited;

			// Also drops any pending password handler, so a popup confirmed after the menu closes
			// does not join.
			this.MainMenuManager.PopUp.ConfirmedWithText -= OnPasswordPopUpConfirmed;
		}

		private void JoinGame()
		{
			if (MatchInfo != null)
			{
				// The state changes to Lobby only when JoinLobby invokes the callback.
				MainMenuManager.JoinLobby(MatchInfo, () =>
				{
					ChangeStateAction(MenuStateCode.Lobby);
				});
			}
		}

		/// <summary>
		/// A non-empty password routes through the popup; otherwise the join happens directly.
		/// Removing before adding keeps the handler from being attached twice.
		/// </summary>
		private void TryToJoinGame()
		{
			if (MatchInfo != null)
			{
				if (MatchInfo.Password != string.Empty)
				{
					m_CashedPopUpMatchInfo = MatchInfo;
					this.MainMenuManager.ShowPopup("PopupWindow:Password:EnterPassword".T(), "Simple:Apply".T(), null, true, null, "PopupWindow:Password:EnterPassword".T());
					this.MainMenuManager.PopUp.ConfirmedWithText -= OnPasswordPopUpConfirmed;
					this.MainMenuManager.PopUp.ConfirmedWithText += OnPasswordPopUpConfirmed;
				}
				else
				{
					JoinGame();
				}
			}
		}

		/// <summary>
		/// The handler is detached first so one confirmation is handled once. A wrong password
		/// shows the popup again with an error text and re-attaches the handler, so the user can
		/// retry any number of times.
		/// </summary>
		private void OnPasswordPopUpConfirmed(string password)
		{
			this.MainMenuManager.PopUp.ConfirmedWithText -= OnPasswordPopUpConfirmed;

			if (m_CashedPopUpMatchInfo == null) return;

			if (m_CashedPopUpMatchInfo.Password != password)
			{
				this.MainMenuManager.ShowPopup("PopupWindow:Password:EnterPassword".T(), "Simple:Apply".T(), null, true, "PopupWindow:Password:Wrong".T(), "PopupWindow:Password:EnterPassword".T());
				this.MainMenuManager.PopUp.ConfirmedWithText += OnPasswordPopUpConfirmed;
			}
			else
			{
                // The cached match is restored as the selection before joining, then cleared.
                MatchInfo = m_CashedPopUpMatchInfo;
                JoinGame();
                m_CashedPopUpMatchInfo = null;
			}
		}


		#region Event Handling
		private void OnHeaderSubmited(CustomSelectable s)
		{
			var id = m_TabsHeaders.IndexOf(s as ChangeSpriteWithTextSubmitableSelectable);
			if (id != -1) CurrentTabIndex = id;
		}

		/// <summary>
		/// Headers are clickable only with a keyboard; a gamepad switches tabs with the rotate
		/// actions, and its selection jumps to the first selectable.
		/// </summary>
		private void OnCurrentInputDeviceChanged()
		{
			if (Root.MappingController == null) return;

			m_FindServerButton.Interactable = Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard;
			m_RecentServersButton.Interactable = Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard;
			m_JoinFriendsButton.Interactable = Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard;

			if (Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.SelectFirst(null, false);
		}

		/// <summary>
		/// Acts only on the Down event and only for non-keyboard devices; the decrement wraps to
		/// the last tab.
		/// </summary>
		private void OnLeft(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down || Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard) return;

			CurrentTabIndex--;
		}

		private void OnRight(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down || Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard) return;

			CurrentTabIndex++;
		}

		private void OnJoinGameSubmited(CustomSelectable a)
		{
			TryToJoinGame();
		}

		/// <summary>
		/// With a keyboard, submitting a server joins it at once; with other devices, focus moves
		/// to the join button instead.
		/// </summary>
		private void OnServerSubmited()
		{
			if (Root.MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
			{
				TryToJoinGame();
			}
			else
			{
				m_JoinGameButton.Select(false);
			}
		}

		private void OnServerSelected(Transport.IMatchInfoSnapshot match)
		{
			MatchInfo = match;
		}
		#endregion
	}
}
