/*
 * A generator variant that consumes a generator item instead of checking the hub counter. It
 * notifies the quest system on success and also shows a slot object once powered. It reuses the
 * base PowerOff state but registers its own StationPowerOn under the same "PowerOn" Id, so the
 * inherited PowerOnState lookup returns this variant.
 */
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace Hub
{
	public class StationGeneratorTerminal : HubStationGeneratorTerminal
	{
		protected class StationPowerOn : NewTerminalState<StationGeneratorTerminal>
		{
			public override string Id
			{
				get
				{
					// Must stay "PowerOn" so the inherited PowerOnState lookup and PowerOff's
					// transition reach this state.
					return "PowerOn";
				}
			}

			public StationPowerOn(StationGeneratorTerminal terminal) : base(terminal)
			{
			}

			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:TransitActivated");
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				Terminal.Locator.TransitSystem.CmdUpdateStationData(Terminal.thisDestination, true, Terminal.stationTerminal.PlayerSpawnPosition);
				Terminal.stationTerminal.CmdSetState(Terminal.stationTerminal.PowerOnState);
				MainAnalytic.TransitStationActivated(null, Terminal.thisDestination);
				Terminal.Broadcast(new AchievCounterUpdatedCmd
				{
					AchievType = AchievementType.TRANSIT
				});
				Terminal.Sound.CmdPlay("TerminalLever");
				Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:TransitActivated");
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.lever.SetTrigger("Action");
				Terminal.StartCoroutine(Terminal.LightOnCoroutine());
				Terminal.StartCoroutine(Terminal.GeneratorStart());
				// The slot is shown both on entry and in UpdateVisualState, so a refreshed view
				// matches a freshly entered one.
				Terminal.slot.SetActive(true);
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.lever.SetTrigger("Action");
				Terminal.LightOn();
				Terminal.Sound.LocalLoop(Terminal.gameObject, "GeneratorSmallWork", 25f);
				Terminal.slot.SetActive(true);
			}
		}

		[SerializeField]
		private GameObject slot;

		/// <summary>
		/// Replaces the base registration, so the base PowerOn is never created for this terminal.
		/// </summary>
		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				PowerOff powerOff = new PowerOff(this);
				StationPowerOn stationPowerOn = new StationPowerOn(this);
				return new Dictionary<string, INewTerminalState>
				{
					{
						powerOff.Id,
						powerOff
					},
					{
						stationPowerOn.Id,
						stationPowerOn
					}
				};
			}
		}

		protected override bool AuthTryActivate()
		{
			// The quest event fires only when a generator was actually consumed. On failure a
			// sound and popup play and the terminal stays in PowerOff.
			if (TerminalUtility.ConsumeGenerator())
			{
				Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("SubwayRestorePower"));
				return true;
			}
			Sound.CmdPlay("TerminalAction");
			ShowPopupViaRpc("Terminal:RequiresGenerator");
			return false;
		}
	}
}
