/*
 * Implements a one-way power supply. Using it while Inactive consumes a Generator quest item, and
 * on success it switches to Active. On entering Active it unlocks and opens the linked doors,
 * powers on the linked devices and starts the generator sounds. Without the item the player only
 * gets an error popup and sound, and once Active, further use only shows an already-activated
 * popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(Sound))]
	public class OfficePowerSupply : NewTerminal
	{
		public class Inactive : NewTerminalState<OfficePowerSupply>
		{
			public override string Id
			{
				get
				{
					return "Inactive";
				}
			}

			public Inactive(OfficePowerSupply terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// ConsumeQuestItem decides the branch; when the item is consumed, the state switches
			/// to Active before the popup and sound are sent.
			/// </summary>
			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				if (Locator.QuestSystem.ConsumeQuestItem("Generator"))
				{
					base.Terminal.AuthSetState(base.Terminal.ActiveState);
					base.Terminal.ShowPopupViaRpc(base.Terminal.m_SuccessfulActivationPopup, 1.5f);
					base.Terminal.Sound.CmdPlay("TerminalAction", 10f, true, false);
				}
				else
				{
					base.Terminal.ShowPopupViaRpc(base.Terminal.m_RequiredGeneratorPopup, 1.5f);
					base.Terminal.Sound.CmdPlay("TerminalError", 10f, true, false);
				}
			}

			public override void VisualPerformState(KeyValueStorage.UID sender)
			{
				base.VisualPerformState(sender);
			}
		}

		public class Active : NewTerminalState<OfficePowerSupply>
		{
			public override string Id
			{
				get
				{
					return "Active";
				}
			}

			public Active(OfficePowerSupply terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// Each door is unlocked before it is opened. Entries in m_PoweredObjects without an
			/// IPowered component are skipped, and the M4Generator quest event fires after the
			/// generator coroutine starts.
			/// </summary>
			public override void AuthEnterState()
			{
				base.AuthEnterState();
				foreach (NewDoor m_DoorTerminal in base.Terminal.m_DoorTerminals)
				{
					m_DoorTerminal.CmdSetLockState(false);
					m_DoorTerminal.CmdOpen();
				}
				foreach (IPowered item in from go in base.Terminal.m_PoweredObjects
				select go.GetComponent<IPowered>())
				{
					if (item != null)
					{
						item.CmdPowerOn();
					}
				}
				base.Terminal.StartCoroutine(this.GeneratorStartCoroutine());
				Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M4Generator"));
			}

			public override void VisualPerformState(KeyValueStorage.UID sender)
			{
				base.VisualPerformState(sender);
				base.Terminal.ShowPopupLocal(base.Terminal.m_AlreadyActivatedPopup, 1.5f);
			}

			/// <summary>
			/// Plays the start-up sound, waits 2 seconds, then switches to the looping work sound.
			/// </summary>
			private IEnumerator GeneratorStartCoroutine()
			{
				base.Terminal.Sound.CmdPlay("GeneratorOn", 10f, true, false);
				yield return new WaitForSeconds(2f);
				base.Terminal.Sound.CmdLoop("GeneratorWork", 10f);
			}
		}

		[SerializeField]
		private List<NewDoor> m_DoorTerminals;

		/// <summary>
		/// GameObjects checked for an IPowered component when the supply becomes Active.
		/// </summary>
		[SerializeField]
		private List<GameObject> m_PoweredObjects;

		[Space]
		[SerializeField]
		private string m_RequiredGeneratorPopup;

		[SerializeField]
		private string m_SuccessfulActivationPopup;

		[SerializeField]
		private string m_AlreadyActivatedPopup;

		protected override Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> StatesRegisterCreator
		{
			get
			{
				NewTerminalState<OfficePowerSupply> value = new Inactive(this);
				NewTerminalState<OfficePowerSupply> value2 = new Active(this);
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

		private NewTerminal<NewTerminalData>.INewTerminalState InactiveState
		{
			get
			{
				return this.GetStateById("Inactive");
			}
		}

		private NewTerminal<NewTerminalData>.INewTerminalState ActiveState
		{
			get
			{
				return this.GetStateById("Active");
			}
		}
	}
}
