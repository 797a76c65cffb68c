/*
 * A single-state terminal: each time its Active state is performed, it tells the linked hologram
 * animal dance to move to its next state and plays the select sound with looping on. The terminal
 * itself never changes state, so it can be used any number of times.
 */
using KeyValueStorage;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(Sound))]
	public class HologramAnimalDanceSelector : NewTerminal
	{
		[SerializeField]
		private HologramAnimalDance m_AnimalDance;

		[SerializeField]
		private string m_SelectSoundId;

		public override string HintText => "Dialog:S16Holograms:ChangeHologram";

		protected override System.Collections.Generic.Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				NewTerminal<NewTerminalData>.INewTerminalState active = new Active(this);
				return new System.Collections.Generic.Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> { {
					active.Id,
					active
				} };
			}
		}

		private NewTerminal<NewTerminalData>.INewTerminalState ActiveState => GetStateById("Active");

		public class Active : NewTerminalState<HologramAnimalDanceSelector>
		{
			public override string Id => "Active";

			public Active(HologramAnimalDanceSelector terminal)
				: base(terminal)
			{
			}

			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.m_AnimalDance.CmdSwitchToNextState();
				Terminal.Sound.CmdPlay(Terminal.m_SelectSoundId, 10f, loop: true);
			}
		}
	}
}
