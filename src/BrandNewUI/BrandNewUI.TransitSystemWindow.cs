/*
 * Runs the transit terminal window. Opening it clears the destination, redraws every station
 * entry, and subscribes to their submits; closing it unsubscribes, so station events are handled
 * only while the window is open. Picking a station makes it the destination and enables the call
 * button. Calling looks up a spawn position, closes the window, and runs a black-screen teleport
 * coroutine on a separately created JobMaker. It then plays a sound at the terminal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NewNetMsg;

namespace BrandNewUI
{
	public class TransitSystemWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
	{
		public KeyValueStorage.UID ObjectUID { get; private set; }

		private IWindow Window
		{
			get
			{
				if (this.m_Window == null)
				{
					this.m_Window = base.GetComponent<IWindow>();
				}
				return this.m_Window;
			}
		}

		private JobMaker JobMaker
		{
			get
			{
				// Created on first use with this object's name as owner, and it runs the teleport
				// coroutine instead of this component.
				return this.m_JobMaker = this.m_JobMaker ?? JobMaker.CreateJobMakerWithOwner(base.name);
			}
		}

		protected override void OnInit()
		{
			base.OnInit();
			foreach (KeyHint keyHint in this.m_Hints)
			{
				keyHint.Init(this.MappingController);
			}
			this.Window.Opened += new Action(this.OnWindowOpened);
			this.Window.Closed += new Action(this.OnWindowClosed);
			this.m_CallTransitButton.Submited += new Action<CustomSelectable>(this.OnTeleportSubmited);
		}

		protected override void OnUninit()
		{
			base.OnUninit();
			this.Window.Opened -= new Action(this.OnWindowOpened);
			this.Window.Closed -= new Action(this.OnWindowClosed);
			this.m_CallTransitButton.Submited -= new Action<CustomSelectable>(this.OnTeleportSubmited);
		}

		private void OnWindowOpened()
		{
			this.Root.RegisterMapping();
			// Each opening starts with no destination, and the call button stays disabled until a
			// station is picked.
			this.m_CurrentDestination = TransitStation.None;
			this.UpdateSubwaysView();
			foreach (SubwayStationUI subwayStationUI in this.m_Subways)
			{
				subwayStationUI.StationSubmited += new Action<TransitStation>(this.OnStationSubmited);
			}
			this.m_CallTransitButton.Interactable = false;
			if (this.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
			{
				// On a gamepad, focus goes to the first selectable, so navigation has a starting
				// point.
				this.Root.SelectFirst(null, false);
			}
		}

		private void OnWindowClosed()
		{
			this.Root.UnregisterMapping();
			foreach (SubwayStationUI subwayStationUI in this.m_Subways)
			{
				subwayStationUI.StationSubmited -= new Action<TransitStation>(this.OnStationSubmited);
			}
		}

		/// <summary>
		/// Display precedence is player-here, then destination, then offline, then default. For
		/// example, the station the player stands at shows "here" even if it is inactive.
		/// </summary>
		private void UpdateSubwaysView()
		{
			foreach (SubwayStationUI subwayStationUI in this.m_Subways)
			{
				bool isOffline = !Locator.TransitSystem.IsActive(subwayStationUI.Station);
				// Compares against the station of the terminal resolved in SetObjectUID.
				bool isPlayerHere = this.m_StationTerminal.Station == subwayStationUI.Station;
				bool isDestination = this.m_CurrentDestination == subwayStationUI.Station;
				if (isPlayerHere)
				{
					subwayStationUI.SetAsPlayerIsHere();
				}
				else if (isDestination)
				{
					subwayStationUI.SetSelectedAsCurrent();
				}
				else if (isOffline)
				{
					subwayStationUI.SetOffline();
				}
				else
				{
					subwayStationUI.SetDefault();
				}
			}
		}

		private void OnStationSubmited(TransitStation destination)
		{
			// Resubmitting the current destination changes nothing.
			if (destination != this.m_CurrentDestination)
			{
				this.m_CurrentDestination = destination;
				this.m_CallTransitButton.Interactable = true;
				this.UpdateSubwaysView();
			}
		}

		private void OnTeleportSubmited(CustomSelectable a)
		{
			Vector3 playerSpawnPosition = Locator.TransitSystem.GetPlayerSpawnPosition(this.m_CurrentDestination);
			// A zero position is treated as no spawn point: nothing happens, and the window stays
			// open.
			if (playerSpawnPosition == Vector3.zero)
			{
				return;
			}
			// The achievement counter goes up by one only when the weapon, boots, armor and helm
			// all match these ids. Any empty slot yields null and fails its comparison.
			if (this.Player.equipment.EquippedWeapon?.id == "Crowbar" && this.Player.equipment.GetItem(ItemType.Boots, DoubleSlotType.None)?.id == "Vapor3Boots" && this.Player.equipment.GetItem(ItemType.Armor, DoubleSlotType.None)?.id == "Vapor3Armor" && this.Player.equipment.GetItem(ItemType.Helm, DoubleSlotType.None)?.id == "Vapor3Helmet")
			{
				this.Player.SteamAchievements.UpdateCounter(AchievementType.VAPOR3, 1, AchievementUpdateType.Increase);
			}
			// The teleport keeps the player's current rotation.
			this.JobMaker.StartCoroutine(this.Teleport(playerSpawnPosition, this.Player.transform.rotation));
			this.Window.Close();
			if (this.m_StationTerminal != null)
			{
				Sound component = this.m_StationTerminal.GetComponent<Sound>();
				if (component != null)
				{
					component.CmdPlaySelectively("TransitTeleportSound", this.Player.UID, 15f, true);
				}
			}
		}

		/// <summary>
		/// Opens the black screen, waits 0.5 s, moves the player, waits 2 s, then closes the black
		/// screen, so the whole sequence takes 2.5 s.
		/// </summary>
		private IEnumerator Teleport(Vector3 position, Quaternion rotation)
		{
			this.Player.Windows.OpenOrQueueWindow(WindowType.BlackScreen);
			yield return new WaitForSeconds(0.5f);
			this.Player.SendCommand<SetTransformCmd>(new SetTransformCmd
			{
				Position = position,
				Rotation = rotation
			});
			yield return new WaitForSeconds(2f);
			this.Player.Windows.CloseOrQueueWindow(WindowType.BlackScreen);
			yield break;
		}

		protected override void OnUpdate()
		{
		}

		protected override void WasSelected(CustomSelectable s)
		{
		}

		public void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			this.ObjectUID = objectUID;
			this.m_StationTerminal = Locator.ObjectCreator.Get<Hub.StationTerminal>(this.ObjectUID);
		}

		/// <summary>
		/// None means no destination has been chosen yet.
		/// </summary>
		private TransitStation m_CurrentDestination = TransitStation.None;

		private JobMaker m_JobMaker;

		[SerializeField]
		private OutlineSelectable m_CallTransitButton;

		[SerializeField]
		private KeyHint[] m_Hints;

		[SerializeField]
		private SubwayStationUI[] m_Subways;

		private IWindow m_Window;

		private Hub.StationTerminal m_StationTerminal;
	}
}
