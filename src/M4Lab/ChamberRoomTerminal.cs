/*
 * Drives a one-shot countdown terminal through three states. BeforeActivate runs the start-up
 * actions and hands over to Performing. Performing ticks once per second until SecondsCounter
 * reaches Timer, and AfterPerforming then opens the door. SecondsCounter and NextSecondTimer live
 * in ChamberRoomTerminalData and reach the states through Data. At the start and on each tick, the
 * remaining seconds are shown as megafone popups and as a subtitle command sent to every player in
 * the director replica. States are looked up by string Id, so each state's Id and the matching
 * GetStateById argument must be the same string.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

namespace M4Lab
{
	public class ChamberRoomTerminal : NewTerminal<ChamberRoomTerminalData>
	{
		private class BeforeActivate : NewTerminalState<ChamberRoomTerminal>
		{
			public BeforeActivate(ChamberRoomTerminal terminal) : base(terminal)
			{
			}

			public override string Id
			{
				get
				{
					return "BeforeActivate";
				}
			}

			/// <summary>
			/// The timer is armed before the switch to Performing, so Performing has a started
			/// timer to check from its first update. Both gates are set to Error and performed, and
			/// the quest system receives "M5ActivateDoor".
			/// </summary>
			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				this.Data.NextSecondTimer = base.Terminal.StartTimeout();
				base.SetDirty("NextSecondTimer");
				base.Terminal.Sound.CmdLoop("signaling", 50f);
				base.Terminal.gate1.SendSetStateCmd(TerminalState.Error);
				base.Terminal.gate1.Perform(sender);
				base.Terminal.gate2.SendSetStateCmd(TerminalState.Error);
				base.Terminal.gate2.Perform(sender);
				Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M5ActivateDoor"));
				// With a fresh counter of 0 this reads "20 seconds before the door was opened.".
				// The same text goes to each megafone and to each player's subtitles for 1 second.
				string text = Timer - this.Data.SecondsCounter + " seconds before the door was opened.";
				foreach (M4LabMegafon m4LabMegafon in base.Terminal.megafones)
				{
					m4LabMegafon.ShowPopup(text, 1f);
				}
				foreach (PlayerInfo current in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
				{
					base.Terminal.SendCommand<ShowSubtitlesCmd>(new ShowSubtitlesCmd
					{
						Receiver = (uint)current.PlayerUID,
						Name = "Teleporter Room",
						Text = text,
						Time = 1f
					});
				}
				base.Terminal.spawner1.CmdSetState(base.Terminal.spawner1.SpawningState);
				base.Terminal.spawner2.CmdSetState(base.Terminal.spawner2.SpawningState);
				base.Terminal.AuthSetState(base.Terminal.PerformingState);
			}
		}

		private class Performing : NewTerminalState<ChamberRoomTerminal>
		{
			public Performing(ChamberRoomTerminal terminal) : base(terminal)
			{
			}

			public override string Id
			{
				get
				{
					return "Performing";
				}
			}

			public override void OnUpdate()
			{
				base.OnUpdate();
				// This body runs only when AuthCheckTimeout accepts the 1-second interval on
				// NextSecondTimer. The timer is restarted inside, so the next tick is measured
				// from this one.
				if (base.Terminal.AuthCheckTimeout(ref this.Data.NextSecondTimer, 1f))
				{
					this.Data.SecondsCounter++;
					this.Data.NextSecondTimer = base.Terminal.StartTimeout();
					base.SetDirty("TimerTicked");
					base.Terminal.Sound.CmdPlay("minibeep", 20f, true, false);
					// Odd counts light the lamp red and even counts white, so the light and the
					// emissive colour of the first material alternate each second: tick 1 is red,
					// tick 2 is white.
					Color color = (this.Data.SecondsCounter % 2 == 1) ? Color.red : Color.white;
					base.Terminal.lampLight.color = color;
					base.Terminal.lampRend.materials[0].SetColor("_EmissionColor", color);
					// Remaining time is Timer minus the new count. For example, tick 1 shows 19
					// and tick 20 shows 0 just before the state changes.
					string text = Timer - this.Data.SecondsCounter + " seconds before the door was opened.";
					foreach (M4LabMegafon m4LabMegafon in base.Terminal.megafones)
					{
						m4LabMegafon.ShowPopup(text, 1f);
					}
					foreach (PlayerInfo current in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
					{
						base.Terminal.SendCommand<ShowSubtitlesCmd>(new ShowSubtitlesCmd
						{
							Receiver = (uint)current.PlayerUID,
							Name = "Teleporter Room",
							Text = text,
							Time = 1f
						});
					}
					// On the tick that brings the counter to exactly 20, the terminal moves to
					// AfterPerforming.
					if (this.Data.SecondsCounter == Timer)
					{
						base.Terminal.AuthSetState(base.Terminal.AfterPerformingState);
					}
				}
			}
		}

		private class AfterPerforming : NewTerminalState<ChamberRoomTerminal>
		{
			public AfterPerforming(ChamberRoomTerminal terminal) : base(terminal)
			{
			}

			public override string Id
			{
				get
				{
					return "AfterPerforming";
				}
			}

			/// <summary>
			/// Entering this state opens the door and sends "M5TimerEnd" to the quest system.
			/// </summary>
			public override void AuthEnterState()
			{
				base.AuthEnterState();
				base.Terminal.door.CmdOpen();
				Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M5TimerEnd"));
			}
		}

		[Header("Chamber Room Terminal")]
		[SerializeField]
		private Door gate1;

		[SerializeField]
		private Door gate2;

		[SerializeField]
		private Renderer lampRend;

		[SerializeField]
		private Light lampLight;

		[SerializeField]
		private MutantSpawner spawner1;

		[SerializeField]
		private MutantSpawner spawner2;

		[SerializeField]
		private NewDoor door;

		[SerializeField]
		private M4LabMegafon[] megafones;

		/// <summary>
		/// Countdown length in seconds, used both for the displayed remaining time and for the end
		/// check.
		/// </summary>
		private const int Timer = 20;

		public NewTerminal<ChamberRoomTerminalData>.INewTerminalState BeforeActiveState
		{
			get
			{
				return base.GetStateById("BeforeActivate");
			}
		}

		public NewTerminal<ChamberRoomTerminalData>.INewTerminalState PerformingState
		{
			get
			{
				return base.GetStateById("Performing");
			}
		}

		public NewTerminal<ChamberRoomTerminalData>.INewTerminalState AfterPerformingState
		{
			get
			{
				return base.GetStateById("AfterPerforming");
			}
		}

		/// <summary>
		/// Builds new state objects on every access, keyed by each state's own Id. The three
		/// getters above look them up with the same literal strings.
		/// </summary>
		protected override Dictionary<string, NewTerminal<ChamberRoomTerminalData>.INewTerminalState> StatesRegisterCreator
		{
			get
			{
				ChamberRoomTerminal.BeforeActivate beforeActivate = new ChamberRoomTerminal.BeforeActivate(this);
				ChamberRoomTerminal.Performing performing = new ChamberRoomTerminal.Performing(this);
				ChamberRoomTerminal.AfterPerforming afterPerforming = new ChamberRoomTerminal.AfterPerforming(this);
				return new Dictionary<string, NewTerminal<ChamberRoomTerminalData>.INewTerminalState>
				{
					{
						beforeActivate.Id,
						beforeActivate
					},
					{
						performing.Id,
						performing
					},
					{
						afterPerforming.Id,
						afterPerforming
					}
				};
			}
		}
	}
}
