/*
 * Runs a networked radio through scripted speech states: NotActive, Introduce, FirstDialog,
 * BeforeSecondDialog and SecondDialog, each keyed by its own Id in StatesRegisterCreator and
 * fetched back through the state properties. Each dialog state speaks its first line on entry,
 * then the authority's OnUpdate speaks the next line whenever the previous line's timeout in the
 * shared GabrielRadioData runs out. Speech shows a popup and sends subtitles to players inside
 * m_Collider. Completing the M2LeaveTheBase step moves a radio sitting in FirstDialog to
 * BeforeSecondDialog, either at init or later through a quest event subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using KeyValueStorage;
using Transport;

public class GabrielRadio : NewTerminal<GabrielRadioData>
{
	/// <summary>
	/// Only players overlapping this box get subtitle commands from Speech; the popup is sent
	/// regardless.
	/// </summary>
	[SerializeField]
	private BoxCollider m_Collider;

	/// <summary>
	/// These lookup literals must match the Id each nested state class returns, or the getters will
	/// not find the registered state.
	/// </summary>
	public INewTerminalState NotActiveState
	{
		get
		{
			return GetStateById("NotActive");
		}
	}
	
	public INewTerminalState IntroduceState
	{
		get
		{
			return GetStateById("Introduce");
		}
	}

	public INewTerminalState FirstDialogState
	{
		get
		{
			return GetStateById("FirstDialog");
		}
	}

	public INewTerminalState SecondDialogState
	{
		get
		{
			return GetStateById("SecondDialog");
		}
	}

	public INewTerminalState BeforeSecondDialogState
	{
		get
		{
			return GetStateById("BeforeSecondDialog");
		}
	}

	/// <summary>
	/// Builds a fresh set of all five states on each get, keyed by each state's own Id;
	/// Dictionary's Add throws ArgumentException on a duplicate key, so every Id must be unique.
	/// </summary>
	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			NotActive notActive = new NotActive(this);
			Introduce introduce = new Introduce(this);
			FirstDialog firstDialog = new FirstDialog(this);
			SecondDialog secondDialog = new SecondDialog(this);
			BeforeSecondDialog beforeSecondDialog = new BeforeSecondDialog(this);

			Dictionary<string, INewTerminalState> statesCreator = new Dictionary<string, INewTerminalState>
			{
				{ notActive.Id, notActive },
				{ introduce.Id, introduce },
				{ firstDialog.Id, firstDialog },
				{ secondDialog.Id, secondDialog },
				{ beforeSecondDialog.Id, beforeSecondDialog }
			};

			return statesCreator;
		}
	}

	/// <summary>
	/// If leaving the base is already done when the radio comes up, an authoritative radio in
	/// FirstDialog moves on at once; otherwise the handler is subscribed to wait for that step.
	/// </summary>
	protected override void OnEnabledAndInitialized(bool hasAuthority)
	{
		base.OnEnabledAndInitialized(hasAuthority);
		if (Locator.QuestSystem.IsTaskCompleted("M2MilitaryTown", "M2LeaveTheBase"))
		{
			if (State.IsEqual(FirstDialogState) && HasAuthority)
			{
				AuthSetState(BeforeSecondDialogState);
			}
		}
		else
		{
			// Subscribed only while the task is still open; the handler unsubscribes itself after
			// the matching step, and OnUninit unsubscribes as well.
			Locator.QuestSystem.OnQuestStepComplete += OnQuestStepComplete;
		}
	}

	public override void OnUninit()
	{
		base.OnUninit();
		Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
	}

	/// <summary>
	/// Shows the text as a popup via RPC, then sends a subtitle command with a fixed speaker name
	/// and the same duration to each Player found in m_Collider.
	/// </summary>
	private void Speech(string text, float duration)
	{
		ShowPopupViaRpc(text, duration);

		foreach (Player player in m_Collider.GetObjectsInArea<Player>())
		{
			SendCommand(new ShowSubtitlesCmd
			{
				Receiver = player.UID,
				Name = "Dialogue:Vapor:Mann_Name",
				Text = text,
				Time = duration
			});
		}
	}

	/// <summary>
	/// Ignores every other quest step and keeps listening for them. The state change needs
	/// authority and a radio still in FirstDialog, but the unsubscribe runs on every instance, so
	/// the handler reacts to this step once per subscription.
	/// </summary>
	private void OnQuestStepComplete(string questId, string stepId)
	{
		if(questId == "M2MilitaryTown" && stepId == "M2LeaveTheBase")
		{
			if (HasAuthority && State.IsEqual(FirstDialogState))
			{
				AuthSetState(BeforeSecondDialogState);
			}

			Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
		}
	}

	#region States
	/// <summary>
	/// Idle state; it defines only its Id and has no enter, update or perform behaviour.
	/// </summary>
	private class NotActive : NewTerminalState<GabrielRadio>
	{
		public NotActive(GabrielRadio terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "NotActive";
			}
		}
	}

	private class Introduce : NewTerminalState<GabrielRadio>
	{
		private const float IntroduceSpeech1Duration = 3f;
		private const float IntroduceSpeech2Duration = 3f;
		private const float IntroduceSpeech3Duration = 3f;

		private const string IntroduceSpeech1Text = "Mind:MilitaryTown:Gabriel1_1";
		private const string IntroduceSpeech2Text = "Mind:MilitaryTown:Gabriel1_2";
		private const string IntroduceSpeech3Text = "Mind:MilitaryTown:Gabriel1_3";

		public Introduce(GabrielRadio terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "Introduce";
			}
		}

		public override void AuthEnterState()
		{
			base .AuthEnterState();

			Terminal.Speech(IntroduceSpeech1Text, IntroduceSpeech1Duration);
			Data.IntroduceTimeout1 = Terminal.StartTimeout();
			SetDirty("Speech1");
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if(!HasAuthority)
			{
				return;
			}

			if(Terminal.AuthCheckTimeout(ref Data.IntroduceTimeout1, IntroduceSpeech1Duration))
			{
				Terminal.Speech(IntroduceSpeech2Text, IntroduceSpeech2Duration);
				Data.IntroduceTimeout2 = Terminal.StartTimeout();
				SetDirty("Speech2");
			}

			if (Terminal.AuthCheckTimeout(ref Data.IntroduceTimeout2, IntroduceSpeech2Duration))
			{
				Terminal.Speech(IntroduceSpeech3Text, IntroduceSpeech3Duration);
				Data.IntroduceTimeout3 = Terminal.StartTimeout();
				SetDirty("Speech3");
			}
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			Terminal.AuthSetState(Terminal.FirstDialogState);
		}
	}

	private class FirstDialog : NewTerminalState<GabrielRadio>
	{
		private const float FDSpeech1Duration = 4f;
		private const float FDSpeech2Duration = 4f;
		private const float FDSpeech3Duration = 4f;
		private const float FDSpeech4Duration = 4f;
		private const float FDSpeech5Duration = 4f;
		private const float FDSpeech6Duration = 4f;
		private const float FDSpeech7Duration = 4f;

		private const string FDSpeech1Text = "Mind:MilitaryTown:Gabriel2_1";
		private const string FDSpeech2Text = "Mind:MilitaryTown:Gabriel2_2";
		private const string FDSpeech3Text = "Mind:MilitaryTown:Gabriel2_3";
		private const string FDSpeech4Text = "Mind:MilitaryTown:Gabriel2_4";
		private const string FDSpeech5Text = "Mind:MilitaryTown:Gabriel2_5";
		private const string FDSpeech6Text = "Mind:MilitaryTown:Gabriel2_6";
		private const string FDSpeech7Text = "Mind:MilitaryTown:Gabriel2_7";

		public FirstDialog(GabrielRadio terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "FirstDialog";
			}
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Terminal.Speech(FDSpeech1Text, FDSpeech1Duration);
			Data.FirstDialogTimeout1 = Terminal.StartTimeout();
			SetDirty("FDSpeech1");
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (!HasAuthority)
			{
				return;
			}

			if (Terminal.AuthCheckTimeout(ref Data.FirstDialogTimeout1, FDSpeech1Duration))
			{
				Terminal.Speech(FDSpeech2Text, FDSpeech2Duration);
				Data.FirstDialogTimeout2 = Terminal.StartTimeout();
				SetDirty("FDSpeech2");
			}

			if (Terminal.AuthCheckTimeout(ref Data.FirstDialogTimeout2, FDSpeech2Duration))
			{
				Terminal.Speech(FDSpeech3Text, FDSpeech3Duration);
				Data.FirstDialogTimeout3 = Terminal.StartTimeout();
				SetDirty("FDSpeech3");
			}
			
			if (Terminal.AuthCheckTimeout(ref Data.FirstDialogTimeout3, FDSpeech3Duration))
			{
				Terminal.Speech(FDSpeech4Text, FDSpeech4Duration);
				Data.FirstDialogTimeout4 = Terminal.StartTimeout();
				SetDirty("FDSpeech4");
			}

			if (Terminal.AuthCheckTimeout(ref Data.FirstDialogTimeout4, FDSpeech4Duration))
			{
				Terminal.Speech(FDSpeech5Text, FDSpeech5Duration);
				Data.FirstDialogTimeout5 = Terminal.StartTimeout();
				SetDirty("FDSpeech5");
			}

			if (Terminal.AuthCheckTimeout(ref Data.FirstDialogTimeout5, FDSpeech5Duration))
			{
				Terminal.Speech(FDSpeech6Text, FDSpeech6Duration);
				Data.FirstDialogTimeout6 = Terminal.StartTimeout();
				SetDirty("FDSpeech6");
			}

			if (Terminal.AuthCheckTimeout(ref Data.FirstDialogTimeout6, FDSpeech6Duration))
			{
				Terminal.Speech(FDSpeech7Text, FDSpeech7Duration);
				Data.FirstDialogTimeout7 = Terminal.StartTimeout();
				SetDirty("FDSpeech7");
				Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M2RadioFirstActivate"));

				// Already out of the base: skip BeforeSecondDialog entirely; otherwise the radio
				// stays in FirstDialog until OnQuestStepComplete moves it on.
				if(Locator.QuestSystem.IsTaskCompleted("M2MilitaryTown", "M2LeaveTheBase"))
				{
					Terminal.AuthSetState(Terminal.SecondDialogState);
				}
			}

			// This state also advances the second dialog's timeouts 2 to 4, reading SecondDialog's
			// public text and duration constants.
			if (Terminal.AuthCheckTimeout(ref Data.SecondDialogTimeout2, SecondDialog.SDSpeech3Duration))
			{
				Terminal.Speech(SecondDialog.SDSpeech3Text, SecondDialog.SDSpeech3Duration);
				Data.SecondDialogTimeout3 = Terminal.StartTimeout();
				SetDirty("SDSpeech3");
			}

			if (Terminal.AuthCheckTimeout(ref Data.SecondDialogTimeout3, SecondDialog.SDSpeech3Duration))
			{
				Terminal.Speech(SecondDialog.SDSpeech4Text, SecondDialog.SDSpeech4Duration);
				Data.SecondDialogTimeout4 = Terminal.StartTimeout();
				SetDirty("SDSpeech4");
			}

			if (Terminal.AuthCheckTimeout(ref Data.SecondDialogTimeout4, SecondDialog.SDSpeech4Duration))
			{
				Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M2RadioSecondActivate"));
			}
		}
	}

	/// <summary>
	/// Silent waiting state reached from FirstDialog after leaving the base; performing it starts
	/// SecondDialog.
	/// </summary>
	private class BeforeSecondDialog : NewTerminalState<GabrielRadio>
	{
		public BeforeSecondDialog(GabrielRadio terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "BeforeSecondDialog";
			}
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			Terminal.AuthSetState(Terminal.SecondDialogState);
		}
	}

	private class SecondDialog : NewTerminalState<GabrielRadio>
	{
		private const float SDSpeech1Duration = 3f;
		private const float SDSpeech2Duration = 3f;
		public const float SDSpeech3Duration = 4f;
		public const float SDSpeech4Duration = 3f;

		private const string SDSpeech1Text = "Mind:MilitaryTown:Gabriel3_1";
		private const string SDSpeech2Text = "Mind:MilitaryTown:Gabriel3_2";
		public const string SDSpeech3Text = "Mind:MilitaryTown:Gabriel3_3";
		public const string SDSpeech4Text = "Mind:MilitaryTown:Gabriel3_4";

		public SecondDialog(GabrielRadio terminal) : base(terminal)
		{
		}

		public override string Id
		{
			get
			{
				return "SecondDialog";
			}
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Terminal.Speech(SDSpeech1Text, SDSpeech1Duration);
			Data.SecondDialogTimeout1 = Terminal.StartTimeout();
			SetDirty("SDSpeech1");
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (!HasAuthority)
			{
				return;
			}

			if (Terminal.AuthCheckTimeout(ref Data.SecondDialogTimeout1, SDSpeech1Duration))
			{
				Terminal.Speech(SDSpeech2Text, SDSpeech2Duration);
				Data.SecondDialogTimeout2 = Terminal.StartTimeout();
				SetDirty("SDSpeech2");
			}

			if (Terminal.AuthCheckTimeout(ref Data.SecondDialogTimeout2, SDSpeech2Duration))
			{
				Terminal.Speech(SDSpeech3Text, SDSpeech3Duration);
				Data.SecondDialogTimeout3 = Terminal.StartTimeout();
				SetDirty("SDSpeech3");
			}

			if (Terminal.AuthCheckTimeout(ref Data.SecondDialogTimeout3, SDSpeech3Duration))
			{
				Terminal.Speech(SDSpeech4Text, SDSpeech4Duration);
				Data.SecondDialogTimeout4 = Terminal.StartTimeout();
				SetDirty("SDSpeech4");
			}

			if (Terminal.AuthCheckTimeout(ref Data.SecondDialogTimeout4, SDSpeech4Duration))
			{
				Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M2RadioSecondActivate"));
			}
		}
	}

	#endregion
}
