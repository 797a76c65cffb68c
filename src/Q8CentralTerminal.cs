/*
 * Two-state terminal. In Virgin, a perform moves it to Used when the quest system's Floppydisk
 * check passes; otherwise it shows a localized popup naming that item. Entering Used activates and
 * performs both side doors, sets the linked timer to Used, switches the light controller on and
 * raises the ActivateCenterTerminal quest event. A perform in Used only shows a power-unavailable
 * popup. Q8MainDoorTerminal sets this terminal back to Virgin.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using UnityEngine;
using SideQuest8;
using static StringExtention;

public class Q8CentralTerminal : NewTerminal
{
	[SerializeField]
	private Door m_LeftDoor;
	[SerializeField]
	private Door m_RightDoor;
	[SerializeField]
	private TimerDM m_TimerDM;
	[SerializeField]
	private LightController m_LightController;

	public override string HintText => "Interface:Fetch:Terminal";

	/// <summary>
	/// These accessors look states up by Id, so the strings must match the Id overrides below.
	/// </summary>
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

	private class Virgin : NewTerminalState<Q8CentralTerminal>
	{
		public Virgin(Q8CentralTerminal terminal) : base(terminal) {}
		public override string Id => "Virgin";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			if (Locator.QuestSystem.CheckQuestItem("Floppydisk"))
			{
				// The door, timer and light effects are in Used.AuthEnterState, so they run on
				// this transition and not on later performs in Used.
				this.Terminal.AuthSetState(this.Terminal.UsedState);
			}
			else
			{
				this.Terminal.ShowPopupViaRpc("Dialog:Terminal:RequiresItem".T() + " " + "Item:Floppydisk".T());
			}
		}
	}

	private class Used : NewTerminalState<Q8CentralTerminal>
	{
		public Used(Q8CentralTerminal terminal) : base(terminal) {}
		public override string Id => "Used";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			this.Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:PowerUnavailable");
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			this.Terminal.m_RightDoor.SendSetStateCmd(TerminalState.Active);
			this.Terminal.m_RightDoor.Perform();
			this.Terminal.m_LeftDoor.SendSetStateCmd(TerminalState.Active);
			this.Terminal.m_LeftDoor.Perform();

			this.Terminal.m_TimerDM.CmdSetState(this.Terminal.m_TimerDM.UsedState);
			this.Terminal.m_LightController.CmdActivate(true);
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("ActivateCenterTerminal"));
		}
	}
}
