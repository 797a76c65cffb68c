/*
 * Gives a terminal with a single Active state; performing it turns off the simulation in the
 * linked hologram controller. Its hint text is a fixed label.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
	public class PinaColada : NewTerminal
	{
		[SerializeField]
		private HologrammController m_HologramController;

		public override string HintText => "Pina Colada";

		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				INewTerminalState newTerminalState = new Active(this);
				return new Dictionary<string, INewTerminalState>
				{
					{ newTerminalState.Id, newTerminalState }
				};
			}
		}

		public class Active : NewTerminalState<PinaColada>
		{
			public override string Id => "Active";

			public Active(PinaColada terminal)
				: base(terminal)
			{
			}

			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				// No state change follows, so each use repeats the deactivate command.
				base.Terminal.m_HologramController.CmdDeactivateSimulation();
			}
		}
	}
}
