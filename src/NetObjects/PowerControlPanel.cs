/*
 * Implements a single-use control panel that applies a configured power action to a list of
 * objects. The first use, in NotUsed, sends power on, power off or toggle to each listed object
 * that has an IPowered component. It then plays the sound, shows a popup and moves to Used. In
 * Used, further use only repeats the sound with an already-performed popup, and the white-noise
 * objects are shown, while NotUsed keeps them hidden.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(Sound))]
	public class PowerControlPanel : NewTerminal
	{
		public class NotUsed : NewTerminalState<PowerControlPanel>
		{
			public override string Id
			{
				get
				{
					return "NotUsed";
				}
			}

			public NotUsed(PowerControlPanel terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// Objects without IPowered are skipped, and a mode outside the three cases sends
			/// nothing, but the panel still moves to Used. For example, in Toggle mode with two
			/// lifts, one Inactive and one Active, the first ends Active and the second Inactive.
			/// </summary>
			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				foreach (IPowered item in from go in base.Terminal.m_ManageableObjects
				select go.GetComponent<IPowered>())
				{
					if (item != null)
					{
						switch (base.Terminal.m_Mode)
						{
						case PowerControlMode.PowerOn:
							item.CmdPowerOn();
							break;
						case PowerControlMode.PowerOff:
							item.CmdPowerOff();
							break;
						case PowerControlMode.Toggle:
							item.CmdToggle();
							break;
						}
					}
				}
				if (base.Terminal.Sound != null)
				{
					base.Terminal.Sound.CmdPlay(base.Terminal.m_InteractSound, 10f, true, false);
				}
				base.Terminal.ShowPopupViaRpc(base.Terminal.m_UsedPopup, 1.5f);
				base.Terminal.AuthSetState(base.Terminal.UsedState);
			}

			/// <summary>
			/// Hides every white-noise object whenever the visual state refreshes in NotUsed.
			/// </summary>
			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				foreach (GameObject m_WhiteNoise in base.Terminal.m_WhiteNoises)
				{
					m_WhiteNoise.SetActive(false);
				}
			}
		}

		public class Used : NewTerminalState<PowerControlPanel>
		{
			public override string Id
			{
				get
				{
					return "Used";
				}
			}

			public Used(PowerControlPanel terminal)
				: base(terminal)
			{
			}

			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				if (base.Terminal.Sound != null)
				{
					base.Terminal.Sound.CmdPlay(base.Terminal.m_InteractSound, 10f, true, false);
				}
				base.Terminal.ShowPopupViaRpc(base.Terminal.m_AlreadyPerfromedPopup, 1.5f);
			}

			/// <summary>
			/// The white noises are switched on both on entry and on refresh, so a later visual
			/// refresh still shows them.
			/// </summary>
			public override void VisualEnterState()
			{
				base.VisualEnterState();
				foreach (GameObject m_WhiteNoise in base.Terminal.m_WhiteNoises)
				{
					m_WhiteNoise.SetActive(true);
				}
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				foreach (GameObject m_WhiteNoise in base.Terminal.m_WhiteNoises)
				{
					m_WhiteNoise.SetActive(true);
				}
			}
		}

		[SerializeField]
		private PowerControlMode m_Mode;

		[SerializeField]
		private List<GameObject> m_ManageableObjects;

		[SerializeField]
		[Space]
		private string m_InteractSound;

		[Space]
		[SerializeField]
		private string m_HintText;

		[SerializeField]
		private Transform m_HintTransfromNullable;

		[SerializeField]
		private string m_UsedPopup;

		[SerializeField]
		private string m_AlreadyPerfromedPopup;

		[SerializeField]
		private List<GameObject> m_WhiteNoises;

		public override string HintText
		{
			get
			{
				return this.m_HintText;
			}
		}

		/// <summary>
		/// Returns a zero offset, placing the hint exactly at HintTransform.
		/// </summary>
		public override Vector3 HintOffset
		{
			get
			{
				return Vector3.zero;
			}
		}

		public override Transform HintTransform
		{
			get
			{
				return this.m_HintTransfromNullable ?? this.transform;
			}
		}

		protected override Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> StatesRegisterCreator
		{
			get
			{
				NewTerminalState<PowerControlPanel> value = new NotUsed(this);
				NewTerminalState<PowerControlPanel> value2 = new Used(this);
				return new Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState>
				{
					{
						value.Id,
						value
					},
					{
						value2.Id,
						value2
					}
				};
			}
		}

		private NewTerminal<NewTerminalData>.INewTerminalState UsedState
		{
			get
			{
				return this.GetStateById("Used");
			}
		}
	}
}
