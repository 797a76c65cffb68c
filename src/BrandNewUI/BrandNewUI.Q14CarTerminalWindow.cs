/*
 * Runs the window for a car terminal object, which lists the car's passengers and lets the first
 * passenger start the ride. SetObjectUID resolves the car, and every handler does nothing with the
 * car while it is null. Opening the window sends a command to add the local player as a passenger
 * and registers the input mappings. While the window is open, a periodic updater refreshes eight
 * passenger lines. Closing removes the player only while the car is in its filled-tank state, then
 * unregisters the mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NewNetMsg;

namespace BrandNewUI
{
	public class Q14CarTerminalWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
	{
		/// <summary>
		/// Set only through SetObjectUID, together with m_Car.
		/// </summary>
		public KeyValueStorage.UID ObjectUID { get; private set; }

		[SerializeField]
		private CustomSelectable m_StartButton;
		[SerializeField]
		private GameObject m_ButtonsRoot;
		[SerializeField]
		private KeyHint[] m_Hints;

		/// <summary>
		/// Null until SetObjectUID runs, or when the lookup finds no car.
		/// </summary>
		private Q14CarTerminal m_Car;
		private PeriodicUpdater m_LinesUpdater;
		private MappingSet m_MainMappings;
		private IWindow m_Window;
		[SerializeField]
		private List<Q14CarTerminalPassengerLine> m_Passengers = new List<Q14CarTerminalPassengerLine>();

		protected override void WasSelected(CustomSelectable s)
		{
		}

		public void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			this.ObjectUID = objectUID;
			this.m_Car = Locator.ObjectCreator.Get<Q14CarTerminal>(objectUID);
		}

		private IWindow Window
		{
			get
			{
				// Fetches the IWindow on the same GameObject on first use and caches it, so later
				// calls skip GetComponent.
				return this.m_Window = this.m_Window ?? base.GetComponent<IWindow>();
			}
		}

		protected override void OnInit()
		{
			base.OnInit();
			KeyHint[] hints = this.m_Hints;
			for (int i = 0; i < hints.Length; i++)
			{
				hints[i].Init(this.MappingController);
			}
			// These subscriptions are removed in OnUninit with equal delegates.
			this.Window.Opened += new Action(this.OnWindowOpened);
			this.Window.Closed += new Action(this.OnWindowClosed);
			this.m_StartButton.Submited += new Action<CustomSelectable>(this.OnStartSubmited);
			// OnUpdate drives this updater with a 0.5 interval, so the passenger lines are rebuilt
			// periodically rather than on every update.
			this.m_LinesUpdater = new PeriodicUpdater(delegate()
			{
				if (this.m_Car == null)
				{
					return;
				}
				// Only the first passenger sees the buttons. With Passengers = [B, A], player B
				// sees them and player A does not.
				this.m_ButtonsRoot.SetActive(this.m_Car.Passengers.Count >= 1 && this.Player.UID == this.m_Car.Passengers[0]);
				// Eight fixed slots: with 3 passengers, slots 0 to 2 show players and slots 3 to 7
				// are set empty.
				for (int i = 0; i < 8; i++)
				{
					if (this.m_Car.Passengers.Count > i)
					{
						// Finds the replicated player info whose UID matches this passenger.
						PlayerInfo playerInfo = Locator.ObjectCreator.DirectorReplica.PlayerInfos.FirstOrDefault((PlayerInfo p) => p.PlayerUID == this.m_Car.Passengers[i]);
						this.m_Passengers[i].SetAsPlayer(playerInfo.PlayerCharacter, playerInfo.PlayerId.ToNickname());
					}
					else
					{
						this.m_Passengers[i].SetAsEmpty();
					}
				}
			}, 0.5f);
			// Back acts only on key release, so pressing or holding it does not close the window.
			this.m_MainMappings = new MappingSet("AutoKitchen_Main", new Dictionary<InputAction, System.Action<InputKeyActionType>>
			{
				{
					InputAction.Back,
					delegate(InputKeyActionType type)
					{
						if (type != InputKeyActionType.Up)
						{
							return;
						}
						this.Window.Close();
					}
				}
			});
		}

		protected override void OnUpdate()
		{
			this.m_LinesUpdater.Update();
		}

		protected override void OnUninit()
		{
			base.OnUninit();
			this.Window.Opened -= new Action(this.OnWindowOpened);
			this.Window.Closed -= new Action(this.OnWindowClosed);
			this.m_StartButton.Submited -= new Action<CustomSelectable>(this.OnStartSubmited);
		}

		private void OnWindowOpened()
		{
			if (this.m_Car != null)
			{
				this.m_Car.SendCommand<Q14CarTerminalAddPassengerCmd>(new Q14CarTerminalAddPassengerCmd
				{
					Player = this.Player.UID
				});
			}
			this.Root.RegisterMapping();
			this.MappingController.RegisterMapping(this.m_MainMappings);
		}

		private void OnWindowClosed()
		{
			// No remove command is sent in any other state, such as the riding state set by the
			// start button, so the player stays a passenger.
			if (this.m_Car != null && this.m_Car.State.IsEqual(this.m_Car.FilledTankState))
			{
				this.m_Car.SendCommand<Q14CarTerminalRemovePassengerCmd>(new Q14CarTerminalRemovePassengerCmd
				{
					Player = this.Player.UID
				});
			}
			// Undoes both registrations made in OnWindowOpened.
			this.Root.UnregisterMapping();
			this.MappingController.UnregisterMapping(this.m_MainMappings);
		}

		private void OnStartSubmited(CustomSelectable a)
		{
			if (this.m_Car != null)
			{
				// Starting the ride switches the car to its riding state.
				this.m_Car.CmdSetState(this.m_Car.RidingCarState);
			}
		}
	}
}
