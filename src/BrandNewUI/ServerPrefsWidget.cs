/*
 * Lets the host set a running server to private, friends-only or public. Init stores the
 * dependencies and shows the current visibility from GameInfo. Submitting a different option
 * records it as pending, hides the main content and opens the shared ConfirmWidget, with this
 * widget subscribed to its events. Confirming commits the choice; when switching to private it
 * first kicks all clients and waits for them to leave. It then writes the new visibility into the
 * master store's game info and into the Steam lobby data and type. Cancel, Back or disabling
 * restores the main content and removes the subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class ServerPrefsWidget : MonoBehaviour
	{
		[SerializeField, Header("References")] private GameObject m_MainContent;
		[SerializeField] private KeyHint m_BackHint;
		[SerializeField] private OutlineSelectable m_PrivateSelectable;
		[SerializeField] private OutlineSelectable m_FriendsSelectable;
		[SerializeField] private OutlineSelectable m_PublicSelectable;
		[SerializeField] private Image m_PrivateImage;
		[SerializeField] private Image m_FriendsImage;
		[SerializeField] private Image m_PublicImage;

		[SerializeField, Header("Data")] private Sprite m_PrivateDefaultSprite;
		[SerializeField] private Sprite m_FriendsDefaultSprite;
		[SerializeField] private Sprite m_PublicDefaultSprite;
		[SerializeField] private Sprite m_PrivateSelectedSprite;
		[SerializeField] private Sprite m_FriendsSelectedSprite;
		[SerializeField] private Sprite m_PublicSelectedSprite;

		public event Action Canceled = () => { };

		/// <summary>
		/// The visibility chosen but not yet confirmed; it becomes SelectedVisibility only in
		/// OnChangePrefsConfirmed.
		/// </summary>
		private ServerVisibility m_CashedVisibility;
		private ServerVisibility m_SelectedVisibility;
		private MappingController m_MappingController;
		private GameServiceLocator m_Locator;
		private MappingSet m_CancelMappings;
		private NetManager m_NetManager;
		private ConfirmWidget m_ConfirmWidget;
		private Player m_Player;

		/// <summary>
		/// The setter keeps the three option images in step: the matching one gets its selected
		/// sprite and the other two get their defaults.
		/// </summary>
		private ServerVisibility SelectedVisibility
		{
			get { return m_SelectedVisibility; }
			set
			{
				m_SelectedVisibility = value;
				m_PrivateImage.sprite = value == ServerVisibility.Private ? m_PrivateSelectedSprite : m_PrivateDefaultSprite;
				m_FriendsImage.sprite = value == ServerVisibility.Friends ? m_FriendsSelectedSprite : m_FriendsDefaultSprite;
				m_PublicImage.sprite = value == ServerVisibility.Public ? m_PublicSelectedSprite : m_PublicDefaultSprite;
			}
		}

		public void Init(Player player, NetManager netManager, MappingController controller, GameServiceLocator locator, ConfirmWidget confirm)
		{
			m_NetManager = netManager;
			m_MappingController = controller;
			m_ConfirmWidget = confirm;
			m_Locator = locator;
			m_Player = player;

			m_BackHint.Init(m_MappingController);

			m_CancelMappings = new MappingSet("ConfirmWidget", new Callbacks()
				{
					{ InputAction.Back, OnBack },
					{ InputAction.Menu, a => { } },
				});

			SelectedVisibility = m_Locator.GameInfo.ServerVisibility;
		}

		private void OnEnable()
		{
			// The controller is null until Init, so an enable before Init registers nothing.
			if (m_MappingController != null)
				m_MappingController.RegisterMapping(m_CancelMappings);

			m_PrivateSelectable.Submited += OnSoloSubmited;
			m_FriendsSelectable.Submited += OnFriendsSubmited;
			m_PublicSelectable.Submited += OnPublicSubmited;
		}

		private void OnDisable()
		{
			if (m_MappingController != null)
				m_MappingController.UnregisterMapping(m_CancelMappings);

			// Closing this widget also closes any open confirmation and removes the confirm
			// handlers.
			OnChangePrefsCanceled();

			m_PrivateSelectable.Submited -= OnSoloSubmited;
			m_FriendsSelectable.Submited -= OnFriendsSubmited;
			m_PublicSelectable.Submited -= OnPublicSubmited;

			// Repeats the removal done in OnChangePrefsCanceled; removing a handler that is not
			// attached from a C# event has no effect.
			m_ConfirmWidget.Canceled -= OnChangePrefsCanceled;
			m_ConfirmWidget.Confirmed -= OnChangePrefsConfirmed;
		}

		private void OnSoloSubmited(CustomSelectable a)
		{
			ChangeServerVisibilityTo(ServerVisibility.Private);
		}

		private void OnFriendsSubmited(CustomSelectable a)
		{
			ChangeServerVisibilityTo(ServerVisibility.Friends);
		}

		private void OnPublicSubmited(CustomSelectable a)
		{
			ChangeServerVisibilityTo(ServerVisibility.Public);
		}

		private void ChangeServerVisibilityTo(ServerVisibility visibility)
		{
			// Choosing the option that is already active opens no prompt.
			if (SelectedVisibility == visibility)
				return;

			m_CashedVisibility = visibility;

			// Maps the enum to a key suffix for the prompt text; for example, Friends gives
			// "ServerVisibility:FriendOnly". An unlisted value leaves the suffix empty.
			string serverType = string.Empty;
			switch (visibility)
			{
				case ServerVisibility.Private:
					serverType = "Solo";
					break;
				case ServerVisibility.Friends:
					serverType = "FriendOnly";
					break;
				case ServerVisibility.Public:
					serverType = "Public";
					break;
			}

			// The title string is then formatted with the visibility name as argument {0}, and the
			// prompt's back hint is hidden.
			m_ConfirmWidget.SetData(string.Format("PopupWindow:ServerVisibility:Title".T(new Dictionary<string, string> { { "[server_type]", ("ServerVisibility:" + serverType).T() } }), visibility.ToString()), withBackButton:false);
			// Added for each prompt and removed in OnChangePrefsCanceled, so each prompt holds one
			// subscription.
			m_ConfirmWidget.Canceled += OnChangePrefsCanceled;
			m_ConfirmWidget.Confirmed += OnChangePrefsConfirmed;
			m_MainContent.SetActive(false);
			m_ConfirmWidget.gameObject.SetActive(true);
		}

		private void OnChangePrefsCanceled()
		{
			m_MainContent.SetActive(true);
			m_ConfirmWidget.gameObject.SetActive(false);
			m_ConfirmWidget.Canceled -= OnChangePrefsCanceled;
			m_ConfirmWidget.Confirmed -= OnChangePrefsConfirmed;
		}

		private void OnChangePrefsConfirmed()
		{
			// Reuses the cancel path to restore the content and unsubscribe before committing the
			// change.
			OnChangePrefsCanceled();

			// Called before the assignment below, so it receives both the previous and the new
			// visibility.
			MainAnalytic.ServerVisibilityChanged(m_Player, SelectedVisibility, m_CashedVisibility);

			SelectedVisibility = m_CashedVisibility;

			// For Private, clients are kicked and the change waits for them to leave; the other
			// values are applied at once.
			if (SelectedVisibility == ServerVisibility.Private)
			{
				// Started on JobMaker's object, so the wait does not depend on this widget staying
				// active.
				JobMaker.jobMaker.StartCoroutine(KickAllPlayersAwaiter());
			}
			else
			{
				ApplyNewServerVisibility();
			}
		}

		private IEnumerator KickAllPlayersAwaiter()
		{
			m_NetManager.KickAllPlayers();
			// Checks once per frame; ApplyNewServerVisibility runs only after the client count
			// reaches one.
			while (m_NetManager.Server.Clients.Count() > 1) // 1 for a host
				yield return null;
			ApplyNewServerVisibility();
		}

		private void ApplyNewServerVisibility()
		{
			// Rebuilds the game info with every field copied except visibility, then pushes it
			// through UpdateGameInfo.
			m_NetManager.MasterStore.GameInfo = new KeyValueStorage.KVSGameInfo(
				m_NetManager.MasterStore.GameInfo.GameID,
				m_NetManager.MasterStore.GameInfo.ServerName,
				m_NetManager.MasterStore.GameInfo.ServerPassword,
				m_NetManager.MasterStore.GameInfo.Region,
				SelectedVisibility,
				m_NetManager.MasterStore.GameInfo.GameMode,
				m_NetManager.MasterStore.GameInfo.FriendlyFire,
				m_NetManager.MasterStore.GameInfo.Seed,
				m_NetManager.MasterStore.GameInfo.SelectedCharacters,
				m_NetManager.MasterStore.GameInfo.Version);

			m_NetManager.MasterStore.UpdateGameInfo(m_NetManager.MasterStore.GameInfo);

			CSteamID id = m_NetManager.Server.LobbyID;
			// The lobby_type entry stores the enum name, for example "Friends", next to the Steam
			// lobby type set below.
			SteamMatchmaking.SetLobbyData(id, "lobby_type", SelectedVisibility.ToString());
			switch (SelectedVisibility)
			{
				case ServerVisibility.Private:
					SteamMatchmaking.SetLobbyType(id, ELobbyType.k_ELobbyTypePrivate);
					break;
				case ServerVisibility.Friends:
					SteamMatchmaking.SetLobbyType(id, ELobbyType.k_ELobbyTypeFriendsOnly);
					break;
				case ServerVisibility.Public:
					SteamMatchmaking.SetLobbyType(id, ELobbyType.k_ELobbyTypePublic);
					break;
			}
		}

		public void InvokeBack()
		{
			OnBack(InputKeyActionType.Down);
		}

		private void OnBack(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
				return;

			// While the prompt is open, Back only closes it; otherwise Canceled is raised.
			if (m_ConfirmWidget.gameObject.activeSelf)
			{
				OnChangePrefsCanceled();
				return;
			}

			Canceled();
		}
	}
}
