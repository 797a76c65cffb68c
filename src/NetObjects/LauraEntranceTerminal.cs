/*
 * Controls the door at Laura's entrance through three terminal states. Entering OnesideLocked
 * closes the door. While in that state, each door open starts a networked timer and a looping
 * beep, and each door close clears them. Once m_ClosingDelay passes, the door is commanded shut.
 * Leaving OnesideLocked always clears the timer. AfterQuest locks the control panel state and
 * opens the door; BeforeLock adds nothing to the base state.
 */
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace NetObjects
{
	public class LauraEntranceTerminalData : NewTerminalData
	{
		/// <summary>
		/// Set from StartTimeout while the door is open in OnesideLocked, and reset to -1 when
		/// cleared.
		/// </summary>
		public float Timer = -1f;

		public override NetDataType DataType => NetDataType.LauraEntranceTerminalData;

		public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
		{
			base.Deserialize(reader, formatVersion);
			Timer = reader.ReadSingle();
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(Timer);
		}
	}

	[RequireComponent(typeof(Sound))]
	public class LauraEntranceTerminal : NewTerminal<LauraEntranceTerminalData>
	{
		[SerializeField]
		private NewDoor m_Door;

		[SerializeField]
		private NewDoorControlPanel m_ControlPanel;

		[SerializeField]
		private float m_ClosingDelay;

		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				INewTerminalState beforeLock = new BeforeLock(this);
				INewTerminalState onesideLocked = new OnesideLocked(this);
				INewTerminalState afterQuest = new AfterQuest(this);
				return new Dictionary<string, INewTerminalState>
				{
					{ beforeLock.Id, beforeLock },
					{ onesideLocked.Id, onesideLocked },
					{ afterQuest.Id, afterQuest }
				};
			}
		}

		private INewTerminalState OnesideLockedState => GetStateById("OnesideLocked");

		private INewTerminalState AfterQuestState => GetStateById("AfterQuest");

		public override void OnInit(bool hasAuthority)
		{
			base.OnInit(hasAuthority);
			m_Door.DoorOpened += OnDoorStateChanged;
			m_Door.DoorClosed += OnDoorStateChanged;
		}

		public override void OnUninit()
		{
			base.OnUninit();
			m_Door.DoorOpened -= OnDoorStateChanged;
			m_Door.DoorClosed -= OnDoorStateChanged;
		}

		public void CmdSetOnesideLocked()
		{
			CmdSetState(OnesideLockedState);
		}

		public void CmdSetAfterQuest()
		{
			CmdSetState(AfterQuestState);
		}

		private void OnDoorStateChanged()
		{
			// Door events are ignored outside OnesideLocked and on non-authority peers, so the
			// timer never starts in the other states.
			if (HasAuthority && base.State.IsEqual(OnesideLockedState))
			{
				// Opening starts the timer and the beep; closing clears them.
				AuthSetClosingTimer(m_Door.IsOpened);
			}
		}

		/// <summary>
		/// Both branches mark the data dirty, so every peer sees the new Timer value.
		/// </summary>
		private void AuthSetClosingTimer(bool enable)
		{
			if (!HasAuthority)
			{
				return;
			}
			if (enable)
			{
				base.Data.Timer = StartTimeout();
				SetDirty("timer in laura entrance Start");
				Sound.CmdLoop("TurretBeep", 15f);
			}
			else
			{
				base.Data.Timer = -1f;
				SetDirty("timer in laura entrance = -1");
				Sound.CmdStop();
			}
		}

		public class BeforeLock : NewTerminalState<LauraEntranceTerminal>
		{
			public BeforeLock(LauraEntranceTerminal terminal)
				: base(terminal)
			{
			}

			public override string Id => "BeforeLock";

			public override void AuthEnterState()
			{
				base.AuthEnterState();
			}
		}

		public class OnesideLocked : NewTerminalState<LauraEntranceTerminal>
		{
			public OnesideLocked(LauraEntranceTerminal terminal)
				: base(terminal)
			{
			}

			public override string Id => "OnesideLocked";

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				base.Terminal.m_Door.CmdClose();
			}

			public override void OnUpdate()
			{
				base.OnUpdate();
				// Fires once the timer started by a door opening has run for m_ClosingDelay.
				if (HasAuthority && Terminal.AuthCheckTimeout(ref Data.Timer, base.Terminal.m_ClosingDelay))
				{
					Terminal.m_Door.CmdClose();
				}
			}

			public override void AuthExitState()
			{
				base.AuthExitState();
				// Clearing on exit stops the beep and resets the timer, so a pending close cannot
				// carry into AfterQuest.
				Terminal.AuthSetClosingTimer(enable: false);
			}
		}

		public class AfterQuest : NewTerminalState<LauraEntranceTerminal>
		{
			public AfterQuest(LauraEntranceTerminal terminal)
				: base(terminal)
			{
			}

			public override string Id => "AfterQuest";

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				// Locks the control panel before opening the door.
				base.Terminal.m_ControlPanel.CmdSetLockState(true);
				base.Terminal.m_Door.CmdOpen();
			}
		}
	}
}
