/*
 * A single-state button that steps the linked confirm panel to its next course. Each perform plays
 * the switch sound, advances the panel, and shows the returned description key as a popup via RPC.
 * Its own emission is held at black.
 */
using KeyValueStorage;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(Sound))]
	[RequireComponent(typeof(MaterialColorChanger))]
	public class HologramCourseSelector : NewTerminal
	{
		[SerializeField]
		private HologramCourseConfirmPanel m_CourseConfirmPanel;

		[SerializeField]
		[Header("Sounds")]
		private string m_SwitchCourseSoundId;

		private MaterialColorChanger m_ColorChanger;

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

		private MaterialColorChanger ColorChanger
		{
			get
			{
				if (!(m_ColorChanger != null))
				{
					return m_ColorChanger = GetComponent<MaterialColorChanger>();
				}
				return m_ColorChanger;
			}
		}

		public class Active : NewTerminalState<HologramCourseSelector>
		{
			public override string Id => "Active";

			public Active(HologramCourseSelector terminal)
				: base(terminal)
			{
			}

			public override void AuthPerformState(UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.Sound.CmdPlay(Terminal.m_SwitchCourseSoundId, 10f);
				// The panel changes state and returns the key in one call; a null return, from a
				// panel in none of its three states, is still passed to ShowPopupViaRpc.
				string hintText = Terminal.m_CourseConfirmPanel.CmdSwitchToNextState();
				Terminal.ShowPopupViaRpc(hintText, 1.5f);
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				// Black emission in both enter and refresh, so this button never glows.
				Terminal.ColorChanger.SetEmissionColor(Color.black);
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.ColorChanger.SetEmissionColor(Color.black);
			}
		}
	}
}
