/*
 * Generator that powers the periscope and torpedo terminal once restarted. In Broken, using it
 * calls TerminalUtility.ConsumeGenerator. On success it moves to Restarted; otherwise it plays a
 * sound and shows a popup saying a generator is required. Entering Restarted on the authority
 * switches the periscope to PowerOn and the torpedo terminal to EmptyTube. It also activates any
 * basement lights, shows the restarted popup, starts the start-up sound sequence and raises the
 * S17Generator quest event. Its visuals turn on the generator object and fire the lever animation.
 */
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using UnityEngine;

public class Q17PowerGenerator : NewTerminal
{
	public class Broken : NewTerminalState<Q17PowerGenerator>
	{
		public override string Id => "Broken";

		public Broken(Q17PowerGenerator terminal)
			: base(terminal)
		{
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			// Success returns immediately, so the missing-generator sound and popup appear only
			// when consumption fails.
			if (TerminalUtility.ConsumeGenerator())
			{
				Terminal.AuthSetState(Terminal.RestartedState);
				return;
			}
			Terminal.Sound.CmdPlay("TerminalAction", 10f, true);
			Terminal.ShowPopupViaRpc("Terminal:RequiresGenerator");
		}
	}

	public class Restarted : NewTerminalState<Q17PowerGenerator>
	{
		public override string Id => "Restarted";

		public Restarted(Q17PowerGenerator terminal)
			: base(terminal)
		{
		}

		public override void AuthPerformState(UID sender)
		{
			base.AuthPerformState(sender);
			Terminal.ShowPopupViaRpc(Terminal.m_AlreadyRestartedKey);
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Terminal.m_Periscope.CmdSetState(Terminal.m_Periscope.PowerOnState);
			Terminal.m_TorpedoTerminal.CmdSetState(Terminal.m_TorpedoTerminal.EmptyTubeState);
			// The light list is optional: a null list skips activation, and each listed light gets
			// its own CmdActivate.
			if (Terminal.m_BasementLights != null)
			{
				foreach (WendigoBasementLight basementLight in Terminal.m_BasementLights)
				{
					basementLight.CmdActivate();
				}
			}
			Terminal.ShowPopupViaRpc(Terminal.m_WasRestartedKey);
			Terminal.StartCoroutine(CmdGeneratorStartSoundCoroutine());
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S17Generator"));
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			Terminal.m_Generator.SetActive(value: true);
			Terminal.m_Lever.SetTrigger("Action");
		}

		/// <summary>
		/// Repeats the enter visuals so that a refresh also shows the running generator and pulled
		/// lever.
		/// </summary>
		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			Terminal.m_Lever.SetTrigger("Action");
			Terminal.m_Generator.SetActive(value: true);
		}

		/// <summary>
		/// Plays the start sound, waits two seconds, then loops the running sound. With no Sound
		/// component nothing plays.
		/// </summary>
		private IEnumerator CmdGeneratorStartSoundCoroutine()
		{
			if (!(Terminal.Sound == null))
			{
				Terminal.Sound.CmdPlay("GeneratorOn", 10f, false);
				yield return new WaitForSeconds(2f);
				Terminal.Sound.CmdLoop("GeneratorWork", 10f);
			}
		}
	}

	[SerializeField]
	private Animator m_Lever;

	[SerializeField]
	private GameObject m_Generator;

	[SerializeField]
	private List<WendigoBasementLight> m_BasementLights;

	[SerializeField]
	private Q17Periscope m_Periscope;

	[SerializeField]
	private Q17TorpedoTerminal m_TorpedoTerminal;

	[SerializeField]
	[Header("Localization keys")]
	private string m_HintText;

	[SerializeField]
	private string m_WasRestartedKey;

	[SerializeField]
	private string m_AlreadyRestartedKey;

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			INewTerminalState broken = new Broken(this);
			INewTerminalState restarted = new Restarted(this);
			return new Dictionary<string, INewTerminalState>
			{
				{
					broken.Id,
					broken
				},
				{
					restarted.Id,
					restarted
				}
			};
		}
	}

	public override string HintText => m_HintText;

	public INewTerminalState BrokenState => GetStateById("Broken");

	public INewTerminalState RestartedState => GetStateById("Restarted");
}
