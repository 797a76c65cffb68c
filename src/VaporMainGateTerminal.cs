/*
 * Gate terminal with Closed and Opened states. A perform while Closed plays an error sound, then
 * moves to Opened if the quest system's key card check passes; otherwise it shows a localized
 * popup naming the card. Entering Opened sends the gate an open command and shows a gate-opened
 * popup. Later performs repeat the error sound and that popup.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using UnityEngine;

public class VaporMainGateTerminal : NewTerminal
{
	[SerializeField]
	private NewDoor m_Gate;

	public INewTerminalState ClosedState => GetStateById("Closed");
	public INewTerminalState OpenedState => GetStateById("Opened");

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			var closed = new Closed(this);
			var opened = new Opened(this);
			return new Dictionary<string, INewTerminalState>
			{
				{ closed.Id, closed },
				{ opened.Id, opened },
			};
		}
	}

	private class Closed : NewTerminalState<VaporMainGateTerminal>
	{
		public Closed(VaporMainGateTerminal terminal) : base(terminal) {}
		public override string Id => "Closed";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			// The error sound plays before the item check, so it sounds on both outcomes.
			this.Terminal.Sound?.CmdPlay("TerminalError", 15f, true);
			if (Locator.QuestSystem.CheckQuestItem("KennicottKeyCard"))
			{
				this.Terminal.AuthSetState(this.Terminal.OpenedState);
			}
			else
			{
				this.Terminal.ShowPopupViaRpc(StringExtention.T("Dialog:Terminal:RequiresItem") + " " + StringExtention.T("Item:KennicottKeyCard"));
			}
		}
	}

	private class Opened : NewTerminalState<VaporMainGateTerminal>
	{
		public Opened(VaporMainGateTerminal terminal)
			: base(terminal)
		{
		}

		public override string Id => "Opened";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			// The gate opens on entry, so this runs once per transition and not on every perform.
			this.Terminal.m_Gate.CmdOpen();
			this.Terminal.ShowPopupViaRpc("Dialog:M3MilitaryTown:GateTerminal_GateOpened");
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			this.Terminal.Sound?.CmdPlay("TerminalError", 15f, true);
			this.Terminal.ShowPopupViaRpc("Dialog:M3MilitaryTown:GateTerminal_GateOpened");
		}
	}
}
