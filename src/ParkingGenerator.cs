/*
 * Parking generator terminal with PowerOff and PowerOn states. Performing while off calls
 * TerminalUtility.ConsumeGenerator; on success it switches to PowerOn, otherwise it plays an
 * action sound and shows a requires-generator popup. Entering PowerOn on the authority notifies
 * the M2ParkingGeneratorRestarted quest event, opens the double door, shows a popup and starts the
 * generator sound sequence. The visual side shows the generator object and triggers the lever's
 * Action animation.
 */
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using UnityEngine;

public class ParkingGenerator : NewTerminal
{
    [SerializeField]
	private NewDoor m_ParkingDoubleDoor;
    [SerializeField]
	private Animator m_Lever;
	[SerializeField]
	private GameObject m_Generator;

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

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			PowerOff powerOffState = new PowerOff(this);
			PowerOn powerOnState = new PowerOn(this);

			Dictionary<string, INewTerminalState> statesCreator = new Dictionary<string, INewTerminalState>
			{
				{ powerOffState.Id, powerOffState },
				{ powerOnState.Id, powerOnState }
			};
			return statesCreator;
		}
	}

	#region States
	private class PowerOff : NewTerminalState<ParkingGenerator>
	{
		public PowerOff(ParkingGenerator terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "PowerOff";
			}
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);

			// A false result leaves the terminal in PowerOff, so performing it again repeats the
			// check.
			if (TerminalUtility.ConsumeGenerator())
			{
				Terminal.AuthSetState(Terminal.PowerOnState);
			}
			else
			{
				Terminal.Sound.CmdPlay("TerminalAction", 10f, true, false);
				Terminal.ShowPopupViaRpc("Terminal:RequiresGenerator");
			}
		}
	}

	private class PowerOn : NewTerminalState<ParkingGenerator>
	{
		public PowerOn(ParkingGenerator terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "PowerOn";
			}
		}

		/// <summary>
		/// Once powered, performing only shows a working popup; nothing in this class switches it
		/// back to PowerOff.
		/// </summary>
		public override void AuthPerformState(UID sender)
		{
			base .AuthPerformState(sender);
			Terminal.ShowPopupViaRpc("Terminal:GeneratorWorking");
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M2ParkingGeneratorRestarted"));
			Terminal.m_ParkingDoubleDoor.CmdOpen();
			Terminal.ShowPopupViaRpc("Dialog:Terminal:GeneratorRestarted");
			Terminal.StartCoroutine(CmdGeneratorStartSoundCoroutine());
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			Terminal.m_Generator.SetActive(true);
			Terminal.m_Lever.SetTrigger("Action");
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			Terminal.m_Lever.SetTrigger("Action");
			Terminal.m_Generator.SetActive(true);
		}

		/// <summary>
		/// Plays the start sound, waits 2 s, then loops the work sound; with no Sound it ends
		/// without playing anything. It is started on the Terminal through StartCoroutine.
		/// </summary>
		private IEnumerator CmdGeneratorStartSoundCoroutine()
		{
			if(Terminal.Sound == null)
			{
				yield break;
			}

			Terminal.Sound.CmdPlay("GeneratorOn", 10f, false, false);
			yield return new WaitForSeconds(2f);
			Terminal.Sound.CmdLoop("GeneratorWork", 10f);
		}
	}
	#endregion
}
