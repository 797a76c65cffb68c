/*
 * Two-state gate terminal, Closed and Opened, registered by Id. Performing while Closed plays a
 * sound and switches to Opened, whose entry opens the linked gate and shows a gate-opened popup.
 * Performing while Opened only repeats the sound and popup; nothing in this class returns the gate
 * to Closed.
 */
using System.Collections.Generic;
using KeyValueStorage;
using UnityEngine;

public class M3MainGate : NewTerminal
{
	[SerializeField]
	private NetObjects.NewDoor m_Gate;

	public INewTerminalState ClosedState
	{
		get
		{
			return GetStateById("Closed");
		}
	}

	public INewTerminalState OpenedState
	{
		get
		{
			return GetStateById("Opened");
		}
	}

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			Closed closed = new Closed(this);
			Opened opened = new Opened(this);

			Dictionary<string, INewTerminalState> statesCreator = new Dictionary<string, INewTerminalState>
			{
				{ closed.Id, closed },
				{ opened.Id, opened }
			};

			return statesCreator;
		}
	}

	#region States
	private class Closed : NewTerminalState<M3MainGate>
	{
		public Closed(M3MainGate terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "Closed";
			}
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			// With no Sound the null-conditional skips playback, but the switch to Opened still
			// happens.
			Terminal.Sound?.CmdPlay("TerminalError", 15f, true, false);
			Terminal.AuthSetState(Terminal.OpenedState);
		}
	}

	private class Opened : NewTerminalState<M3MainGate>
	{
		public Opened(M3MainGate terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "Opened";
			}
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			// Runs on entry to Opened, so the gate is told to open once per transition, not on
			// each perform.
			Terminal.m_Gate.CmdOpen();
			Terminal.ShowPopupViaRpc("Dialog:M3MilitaryTown:GateTerminal_GateOpened");
		}

		public override void AuthPerformState(UID sender)
		{
			base .AuthPerformState(sender);
			Terminal.Sound?.CmdPlay("TerminalError", 15f, true, false);
			Terminal.ShowPopupViaRpc("Dialog:M3MilitaryTown:GateTerminal_GateOpened");
		}
	}
	#endregion
}
