/*
 * One-shot trigger: on the authority, the first living player to enter its collider while it is
 * Virgin moves it to Used. Entering Used sets the linked radio to its introduce state, and Used's
 * visuals deactivate the whole object.
 */
using System.Collections.Generic;
using UnityEngine;

public class GabrielActivateTrigger : NewTerminal
{
	[SerializeField] private GabrielRadio m_GabrielRadio;

	public INewTerminalState VirginState
	{
		get { return GetStateById("Virgin"); }
	}

	public INewTerminalState UsedState
	{
		get { return GetStateById("Used"); }
	}
	
	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			var virgin = new Virgin(this);
			var used = new Used(this);

			return new Dictionary<string, INewTerminalState>
			{
				{virgin.Id, virgin},
				{used.Id, used}
			};
		}
	}

	private class Virgin : NewTerminalState<GabrielActivateTrigger>
	{
		public Virgin(GabrielActivateTrigger terminal) : base(terminal) { }
		public override string Id {get { return "Virgin"; } }
	}

	private class Used : NewTerminalState<GabrielActivateTrigger>
	{
		public Used(GabrielActivateTrigger terminal) : base(terminal) { }
		public override string Id { get { return "Used"; } }

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			Terminal.gameObject.SetActive(false);
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			Terminal.gameObject.SetActive(false);
		}

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			Terminal.m_GabrielRadio.CmdSetState(Terminal.m_GabrielRadio.IntroduceState);
		}
	}

	/// <summary>
	/// Ignored where there is no authority and after the state leaves Virgin, so the radio is
	/// started only once; dead players and colliders without a Player do not count.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		if (!HasAuthority || !State.IsEqual(VirginState))
			return;

		var player = other.GetComponent<Player>();
		if (player != null && !player.Dead)
			AuthSetState(UsedState);
	}
}
