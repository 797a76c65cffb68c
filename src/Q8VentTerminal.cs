/*
 * Two-state vent terminal. In Virgin, a perform moves it to Used when the quest system's KeyCardDM
 * check succeeds; otherwise it shows a localized popup naming that item. Entering Used sends the
 * main door terminal to Open and disables all three dark matter objects. It also sets the spawner
 * to RdyToSpawn, which removes its enemies, resets the timer to Virgin, switches the lights off,
 * raises ActivatedVent and plays a switch sound when a Sound exists. A perform in Used only shows
 * a popup.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using UnityEngine;
using SideQuest8;
using static StringExtention;

public class Q8VentTerminal : NewTerminal
{
	[SerializeField]
	private Q8MainDoorTerminal m_MainDoorTerminal;
	[SerializeField]
	private DarkMatter m_CenterDarkMatter;
	[SerializeField]
	private DarkMatter m_RightDarkMatter;
	[SerializeField]
	private DarkMatter m_LeftDarkMatter;
	[SerializeField]
	private EnemySpawner m_EnemySpawner;
	[SerializeField]
	private LightController m_LightController;
	[SerializeField]
	private TimerDM m_TimerDM;

	public override string HintText => "Interface:Fetch:Terminal";

	public INewTerminalState VirginState => GetStateById("Virgin");
	public INewTerminalState UsedState => GetStateById("Used");

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			var virgin = new Virgin(this);
			var used = new Used(this);
			return new Dictionary<string, INewTerminalState>
			{
				{ virgin.Id, virgin },
				{ used.Id, used },
			};
		}
	}

	private class Virgin : NewTerminalState<Q8VentTerminal>
	{
		public Virgin(Q8VentTerminal terminal) : base(terminal) {}
		public override string Id => "Virgin";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			if (Locator.QuestSystem.CheckQuestItem("KeyCardDM"))
			{
				this.Terminal.AuthSetState(this.Terminal.UsedState);
			}
			else
			{
				this.Terminal.ShowPopupViaRpc("Dialog:Terminal:RequiresItem".T() + " " + "Item:KeyCardDM".T());
			}
		}
	}

	private class Used : NewTerminalState<Q8VentTerminal>
	{
		public Used(Q8VentTerminal terminal) : base(terminal) {}
		public override string Id => "Used";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			this.Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:PowerUnavailable");
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			// The main door goes to Open first. The later steps reverse what the main door's
			// CanBeOpened set up: the side dark matter goes from enabled to disabled, and the
			// spawner goes from spawning to cleared.
			this.Terminal.m_MainDoorTerminal.CmdSetState(this.Terminal.m_MainDoorTerminal.OpenState);
			this.Terminal.m_CenterDarkMatter.CmdSetState(this.Terminal.m_CenterDarkMatter.DisabledState);
			this.Terminal.m_RightDarkMatter.CmdSetState(this.Terminal.m_RightDarkMatter.DisabledState);
			this.Terminal.m_LeftDarkMatter.CmdSetState(this.Terminal.m_LeftDarkMatter.DisabledState);
			this.Terminal.m_EnemySpawner.CmdSetState(this.Terminal.m_EnemySpawner.RdyToSpawnState);
			this.Terminal.m_TimerDM.CmdSetState(this.Terminal.m_TimerDM.VirginState);
			this.Terminal.m_LightController.CmdActivate(false);
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("ActivatedVent"));
			// When Sound is null, the call is skipped.
			this.Terminal.Sound?.CmdPlay("VentilationSwitch", 10.0f, true);
		}
	}
}
