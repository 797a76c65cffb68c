/*
 * Readable note terminal with two states. Using it in NotReaded opens the note window for the
 * sender, raises the S17ExploreTheSubmarine quest event and switches to Readed. The quest event is
 * therefore raised only on the first read, while Readed just opens the window again. The window
 * takes its body from TextWindow, which returns the serialized message ID, and its title from
 * TitleWindow, which reuses the hint text.
 */
using System.Collections.Generic;
using BrandNewUI;
using KeyValueStorage;
using Transport;
using UnityEngine;

public class Q17CaptainNote : NewTerminal, INoteTerminal
{
	private class NotReaded : NewTerminalState<Q17CaptainNote>
	{
		public NotReaded(Q17CaptainNote terminal)
			: base(terminal)
		{
		}

		public override string Id => "NotReaded";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			// The window goes to the interacting player by casting the sender UID to uint, and
			// WindowOwner ties it back to this terminal.
			Terminal.SendCommand(new OpenWindowCmd
			{
				Receiver = (uint)sender,
				WindowOwner = Terminal.UID,
				WindowType = WindowType.Q17CaptainNote
			});
			Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S17ExploreTheSubmarine"));
			Terminal.AuthSetState(Terminal.ReadedState);
		}
	}

	private class Readed : NewTerminalState<Q17CaptainNote>
	{
		public Readed(Q17CaptainNote terminal)
			: base(terminal)
		{
		}

		public override string Id => "Readed";

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			Terminal.SendCommand(new OpenWindowCmd
			{
				Receiver = (uint)sender,
				WindowOwner = Terminal.UID,
				WindowType = WindowType.Q17CaptainNote
			});
		}
	}

	[SerializeField]
	private Q17CaveBlockade m_CaveBlockade;

	[SerializeField]
	private string m_MessageID;

	[SerializeField]
	private string m_HintText;

	public override string HintText => m_HintText;

	public string TextWindow => m_MessageID;

	public string TitleWindow => HintText;

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			INewTerminalState notReaded = new NotReaded(this);
			INewTerminalState readed = new Readed(this);
			return new Dictionary<string, INewTerminalState>
			{
				{
					notReaded.Id,
					notReaded
				},
				{
					readed.Id,
					readed
				}
			};
		}
	}

	public INewTerminalState NotReadedState => GetStateById("NotReaded");

	public INewTerminalState ReadedState => GetStateById("Readed");
}
