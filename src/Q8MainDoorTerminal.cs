/*
 * Main-door terminal that runs a reset-and-open cycle across linked dark matter objects, doors, an
 * enemy spawner, a light controller and the central terminal. A perform in CanBeOpened does all
 * the setup and moves straight to Open, whose entry opens the main door. WaitForCleanup closes the
 * main door, stores StartTimeout's value in Data.CleanupTimer and polls AuthCheckTimeout against
 * the day cycle length before returning to CanBeOpened. Q8VentTerminal's Used state sends this
 * terminal to Open.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using UnityEngine;

public class Q8MainDoorTerminal : NewTerminal<Q8MainDoorTerminalData>
{
	[SerializeField]
	private DarkMatter m_RightDarkMatter;
	[SerializeField]
	private DarkMatter m_LeftDarkMatter;
	[SerializeField]
	private DarkMatter m_CenterDarkMatter;
	[SerializeField]
	private Door m_MainDoor;
	[SerializeField]
	private Door m_RightDoor;
	[SerializeField]
	private Door m_LeftDoor;
	[SerializeField]
	private EnemySpawner m_EnemySpawner;
	[SerializeField]
	private SideQuest8.LightController m_LightController;
	[SerializeField]
	private Q8CentralTerminal m_CentralTerminal;

	public override string HintText => "Terminal:DoorTerminal";

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			var canBeOpened = new CanBeOpened(this);
			var open = new Open(this);
			var waitForCleanup = new WaitForCleanup(this);
			return new Dictionary<string, INewTerminalState>
			{
				{ canBeOpened.Id, canBeOpened },
				{ open.Id, open },
				{ waitForCleanup.Id, waitForCleanup },
			};
		}
	}

	public INewTerminalState CanBeOpenedState => GetStateById("CanBeOpened");
	public INewTerminalState OpenState => GetStateById("Open");
	public INewTerminalState WaitForCleanupState => GetStateById("WaitForCleanup");

	private class CanBeOpened : NewTerminalState<Q8MainDoorTerminal>
	{
		public CanBeOpened(Q8MainDoorTerminal terminal) : base(terminal) {}
		public override string Id => "CanBeOpened";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);

			this.Terminal.m_RightDarkMatter.CmdSetState(this.Terminal.m_RightDarkMatter.EnabledState);
			this.Terminal.m_LeftDarkMatter.CmdSetState(this.Terminal.m_LeftDarkMatter.EnabledState);
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("ActivateLaboratoryTerminal"));
			// When the spawner enters Spawn, it removes its previous enemies before requesting new
			// ones.
			this.Terminal.m_EnemySpawner.CmdSetState(this.Terminal.m_EnemySpawner.SpawnState);
			this.Terminal.m_CenterDarkMatter.CmdSetState(this.Terminal.m_CenterDarkMatter.DisabledState);
			this.Terminal.m_RightDoor.SendSetStateCmd(TerminalState.NonActive);
			this.Terminal.m_RightDoor.Perform();
			this.Terminal.m_LeftDoor.SendSetStateCmd(TerminalState.NonActive);
			this.Terminal.m_LeftDoor.Perform();
			this.Terminal.m_LightController.CmdActivate(false);

			// Resetting the central terminal to Virgin means its side doors and lights come back
			// only after another Floppydisk check passes; here the side doors are set NonActive
			// and the lights off to match.
			this.Terminal.m_CentralTerminal.CmdSetState(this.Terminal.m_CentralTerminal.VirginState);
			// The transition comes last, so Open's entry, which opens the main door, follows all
			// of the setup above.
			this.Terminal.AuthSetState(this.Terminal.OpenState);
		}
	}

	private class Open : NewTerminalState<Q8MainDoorTerminal>
	{
		public Open(Q8MainDoorTerminal terminal) : base(terminal) {}
		public override string Id => "Open";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			this.Terminal.m_MainDoor.SendSetStateCmd(TerminalState.Active);
			this.Terminal.m_MainDoor.Perform();
			this.Terminal.ShowPopupViaRpc("Dialog:Terminal:DoorOpened");
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			this.Terminal.ShowPopupViaRpc("Dialog:Terminal:DoorOpened");
		}
	}

	private class WaitForCleanup : NewTerminalState<Q8MainDoorTerminal>
	{
		public WaitForCleanup(Q8MainDoorTerminal terminal) : base(terminal) {}
		public override string Id => "WaitForCleanup";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			this.Terminal.m_MainDoor.SendSetStateCmd(TerminalState.NonActive);
			this.Terminal.m_MainDoor.Perform();
			// The value from StartTimeout is kept in the terminal data, so it is serialized and
			// sent with the other fields.
			Data.CleanupTimer = this.Terminal.StartTimeout();
			SetDirty("StartTimeout");
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// CleanupTimer is passed by ref, so AuthCheckTimeout can update the stored value; the
			// limit is one day cycle length.
			if (this.Terminal.AuthCheckTimeout(ref Data.CleanupTimer, Locator.DayNightControl.DayCycleLength))
			{
				this.Terminal.AuthSetState(this.Terminal.CanBeOpenedState);
			}
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			this.Terminal.ShowPopupViaRpc("Dialog:S8DarkMatter:TerminalBroken");
		}
	}
}
