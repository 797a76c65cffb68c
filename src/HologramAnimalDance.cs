/*
 * Cycles a hologram projector through four animal holograms using the terminal state machine from
 * NewTerminal. Each animal state maps to one serialized GameObject. On entering or refreshing its
 * visuals, a state first hides all four through DeactivateAllHolograms and then shows its own, so
 * at most one animal is visible. CmdSwitchToNextState picks the successor of the current state and
 * requests it with CmdSetState. States are registered under their Id and fetched back through
 * lookup properties that use the same string literals.
 */
using System.Collections.Generic;
using UnityEngine;

public class HologramAnimalDance : NewTerminal
{
	/// <summary>
	/// Shows no hologram. Both visual hooks hide all four objects, so any refresh in this state
	/// clears whatever was left visible.
	/// </summary>
	public class Inactive : NewTerminalState<HologramAnimalDance>
	{
		public override string Id => "Inactive";

		public Inactive(HologramAnimalDance terminal)
			: base(terminal)
		{
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			Terminal.DeactivateAllHolograms();
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			Terminal.DeactivateAllHolograms();
		}
	}

	public class Boar : NewTerminalState<HologramAnimalDance>
	{
		public override string Id => "Boar";

		public Boar(HologramAnimalDance terminal)
			: base(terminal)
		{
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			SetAnimal();
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			SetAnimal();
		}

		/// <summary>
		/// Hiding everything first matters, since otherwise the previously shown animal would stay
		/// active alongside this one. Deer, Bear and Wolf repeat this with their own object.
		/// </summary>
		private void SetAnimal()
		{
			Terminal.DeactivateAllHolograms();
			Terminal.m_HolograficBoar.SetActive(value: true);
		}
	}

	public class Deer : NewTerminalState<HologramAnimalDance>
	{
		public override string Id => "Deer";

		public Deer(HologramAnimalDance terminal)
			: base(terminal)
		{
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			SetAnimal();
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			SetAnimal();
		}

		private void SetAnimal()
		{
			Terminal.DeactivateAllHolograms();
			Terminal.m_HolograficDeer.SetActive(value: true);
		}
	}

	public class Bear : NewTerminalState<HologramAnimalDance>
	{
		public override string Id => "Bear";

		public Bear(HologramAnimalDance terminal)
			: base(terminal)
		{
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			SetAnimal();
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			SetAnimal();
		}

		private void SetAnimal()
		{
			Terminal.DeactivateAllHolograms();
			Terminal.m_HolograficBear.SetActive(value: true);
		}
	}

	public class Wolf : NewTerminalState<HologramAnimalDance>
	{
		public override string Id => "Wolf";

		public Wolf(HologramAnimalDance terminal)
			: base(terminal)
		{
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			SetAnimal();
		}

		public override void UpdateVisualState()
		{
			base.UpdateVisualState();
			SetAnimal();
		}

		private void SetAnimal()
		{
			Terminal.DeactivateAllHolograms();
			Terminal.m_HolograficWolf.SetActive(value: true);
		}
	}

	[SerializeField]
	private GameObject m_HolograficBoar;

	[SerializeField]
	private GameObject m_HolograficDeer;

	[SerializeField]
	private GameObject m_HolograficBear;

	[SerializeField]
	private GameObject m_HolograficWolf;

	/// <summary>
	/// Each key is the state's Id, and the lookup properties below pass the same literals to
	/// GetStateById, so the two must stay identical.
	/// </summary>
	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			INewTerminalState inactive = new Inactive(this);
			INewTerminalState boar = new Boar(this);
			INewTerminalState deer = new Deer(this);
			INewTerminalState bear = new Bear(this);
			INewTerminalState wolf = new Wolf(this);
			return new Dictionary<string, INewTerminalState>
			{
				{
					inactive.Id,
					inactive
				},
				{
					boar.Id,
					boar
				},
				{
					deer.Id,
					deer
				},
				{
					bear.Id,
					bear
				},
				{
					wolf.Id,
					wolf
				}
			};
		}
	}

	private INewTerminalState InactiveState => GetStateById("Inactive");

	private INewTerminalState BoarState => GetStateById("Boar");

	private INewTerminalState DeerState => GetStateById("Deer");

	private INewTerminalState BearState => GetStateById("Bear");

	private INewTerminalState WolfState => GetStateById("Wolf");

	/// <summary>
	/// Cycles Inactive to Boar to Deer to Bear to Wolf, and then Wolf back to Boar, so Inactive is
	/// never re-entered from here. For example, from Bear the Wolf state is requested. If the
	/// current state matches none of the five, nothing is sent.
	/// </summary>
	public void CmdSwitchToNextState()
	{
		if (State.IsEqual(InactiveState))
		{
			CmdSetState(BoarState);
		}
		else if (State.IsEqual(BoarState))
		{
			CmdSetState(DeerState);
		}
		else if (State.IsEqual(DeerState))
		{
			CmdSetState(BearState);
		}
		else if (State.IsEqual(BearState))
		{
			CmdSetState(WolfState);
		}
		else if (State.IsEqual(WolfState))
		{
			CmdSetState(BoarState);
		}
	}

	/// <summary>
	/// Turns all four off regardless of which was on; every state calls this before showing
	/// anything.
	/// </summary>
	private void DeactivateAllHolograms()
	{
		m_HolograficBoar.SetActive(value: false);
		m_HolograficBear.SetActive(value: false);
		m_HolograficDeer.SetActive(value: false);
		m_HolograficWolf.SetActive(value: false);
	}
}
