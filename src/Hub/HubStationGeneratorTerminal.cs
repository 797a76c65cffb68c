/*
 * A two-state generator terminal, PowerOff and PowerOn, that powers a paired StationTerminal and
 * its transit station. Performing in PowerOff calls AuthTryActivate, which here succeeds only
 * while the hub counter is active. On success the terminal moves to PowerOn, whose authority entry
 * marks the station usable, mirrors the state onto the station terminal, records analytics,
 * broadcasts a transit achievement update and shows a popup. States are found by their Id strings,
 * so the keys built in StatesRegisterCreator must match the Ids that PowerOffState and
 * PowerOnState look up.
 */
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace Hub
{
	public class HubStationGeneratorTerminal : NewTerminal
	{
		protected class PowerOff : NewTerminalState<HubStationGeneratorTerminal>
		{
			public override string Id
			{
				get
				{
					return "PowerOff";
				}
			}

			public PowerOff(HubStationGeneratorTerminal terminal) : base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				// Marks this destination unusable in the transit system, passing the paired
				// terminal's spawn point, then puts that terminal into its own PowerOff state.
				Locator.TransitSystem.CmdUpdateStationData(Terminal.thisDestination, false, Terminal.stationTerminal.PlayerSpawnPosition);
				Terminal.stationTerminal.CmdSetState(Terminal.stationTerminal.PowerOffState);
			}

			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				// On failure AuthTryActivate has already shown a popup, and the terminal stays in
				// PowerOff.
				if (Terminal.AuthTryActivate())
				{
					Terminal.AuthSetState(Terminal.PowerOnState);
				}
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.LightOff();
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.LightOff();
			}
		}

		protected class PowerOn : NewTerminalState<HubStationGeneratorTerminal>
		{
			public override string Id
			{
				get
				{
					return "PowerOn";
				}
			}

			public PowerOn(HubStationGeneratorTerminal terminal) : base(terminal)
			{
			}

			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				// Performing again while already powered only repeats the activation popup.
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
			}

			/// <summary>
			/// Jumps straight to the final look, with full light and the working loop, instead of
			/// the fade and start-up sound that VisualEnterState runs.
			/// </summary>
			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.lever.SetTrigger("Action");
				Terminal.LightOn();
				Terminal.Sound.LocalLoop(Terminal.gameObject, "GeneratorSmallWork", 25f);
			}
		}

		[SerializeField]
		protected Animator lever;

		[SerializeField]
		protected Light light;

		[SerializeField]
		protected StationTerminal stationTerminal;

		[SerializeField]
		protected TransitStation thisDestination;

		private const float MAX_INTENSITY = 2f;

		public override string HintText
		{
			get
			{
				return "Dialog:S12HomeSweetHome:ActivateTransit";
			}
		}

		protected virtual bool AuthTryActivate()
		{
			if (Locator.DayNightControl.HubCounter.Active)
			{
				return true;
			}
			ShowPopupViaRpc("Dialog:S12HomeSweetHome:PowerUnavailable");
			return false;
		}

		protected void LightOn()
		{
			light.enabled = true;
			light.intensity = 2f;
		}

		protected void LightOff()
		{
			light.enabled = false;
		}

		protected IEnumerator GeneratorStart()
		{
			// Plays the start-up sound, then switches to the looping working sound after 2
			// seconds.
			Sound.CmdPlay("GeneratorOn", 25f, true);
			yield return new WaitForSeconds(2f);
			Sound.CmdLoop("GeneratorSmallWork", 25f);
		}

		protected IEnumerator LightOnCoroutine()
		{
			light.enabled = true;
			// The light's current intensity is the fade target. At intensity 2 the loop rises in
			// 0.1 steps every 0.1 s, so the fade lasts about two seconds. If the intensity is 0,
			// the loop runs once at 0.
			float totalIntensity = light.intensity;
			for (float intensity = 0f; intensity <= totalIntensity; intensity += 0.1f)
			{
				light.intensity = intensity;
				yield return new WaitForSeconds(0.1f);
			}
		}

		public INewTerminalState PowerOffState
		{
			get
			{
				return GetStateById("PowerOff");
			}
		}

		public INewTerminalState PowerOnState
		{
			get
			{
				return GetStateById("PowerOn");
			}
		}

		/// <summary>
		/// Each read builds new state objects. Duplicate Ids would make the dictionary initializer
		/// throw.
		/// </summary>
		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				PowerOff powerOff = new PowerOff(this);
				PowerOn powerOn = new PowerOn(this);
				return new Dictionary<string, INewTerminalState>
				{
					{
						powerOff.Id,
						powerOff
					},
					{
						powerOn.Id,
						powerOn
					}
				};
			}
		}
	}
}
