/*
 * Models a powered lift terminal as a two-state machine. While Inactive, using it only gives
 * no-power feedback. While Active, it teleports the player to a destination point, or, if the lift
 * is locked, first tries to unlock it. Both the Cmd power methods and CreateInitialData look
 * states up by the same Id strings that key the registry from StatesRegisterCreator. Outside code
 * switches power through the IPowered methods, and each state sets the terminal's material color
 * on entry and on visual refresh.
 */
using BrandNewUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using NewNetMsg;

namespace NetObjects
{
	/// <summary>
	/// The color changer and lock components required here are fetched lazily and cached by the
	/// ColorChanger and Lockable properties.
	/// </summary>
	[RequireComponent(typeof(MaterialColorChanger), typeof(Sound), typeof(LockableBehaviour))]
	public class LiftTerminal : NewTerminal, IPowered
	{
		public class Inactive : NewTerminalState<LiftTerminal>
		{
			public override string Id
			{
				get
				{
					return "Inactive";
				}
			}

			public Inactive(LiftTerminal terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// Plays the no-power sound and raises the optional quest event; a null or empty event
			/// id skips the notification.
			/// </summary>
			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				base.Terminal.Sound.CmdPlay(base.Terminal.m_RequiredPowerSound, 10f, true, false);
				if (!string.IsNullOrEmpty(base.Terminal.m_TryingToUseNoPowerQuestEventId))
				{
					Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(base.Terminal.m_TryingToUseNoPowerQuestEventId));
				}
			}

			/// <summary>
			/// Shows the no-power popup for 1.5 seconds with the local popup call, while the Active
			/// state sends its popups through ShowPopupViaRpc.
			/// </summary>
			public override void VisualPerformState(KeyValueStorage.UID sender)
			{
				base.VisualPerformState(sender);
				base.Terminal.ShowPopupLocal(base.Terminal.m_RequiredPowerBubbleId, 1.5f);
			}

			/// <summary>
			/// The color is set both on entry and in UpdateVisualState, so a refresh without a
			/// transition still shows the inactive color.
			/// </summary>
			public override void VisualEnterState()
			{
				base.VisualEnterState();
				base.Terminal.ColorChanger.MaterialMainColor = base.Terminal.m_InactiveColor;
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				base.Terminal.ColorChanger.MaterialMainColor = base.Terminal.m_InactiveColor;
			}
		}

		public class Active : NewTerminalState<LiftTerminal>
		{
			public override string Id
			{
				get
				{
					return "Active";
				}
			}

			public Active(LiftTerminal terminal)
				: base(terminal)
			{
			}

			/// <summary>
			/// Logs an error and does nothing if the sender is not a Player or no destination point
			/// is assigned. An unlocked lift teleports at once. A locked lift asks the lock to
			/// unlock for this sender, and a successful unlock only plays feedback, so the player
			/// must use the lift again to travel.
			/// </summary>
			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				Player player = Locator.ObjectCreator.Get<Player>(sender);
				if (player == null)
				{
					Debug.LogError(("There is no player in " + sender));
				}
				else if (base.Terminal.m_DestinationPoint == null)
				{
					Debug.LogError(("There is no destination point at lift: " + base.Terminal.gameObject.name));
				}
				else if (!base.Terminal.Lockable.IsLocked)
				{
					this.Teleport(player);
					base.Terminal.Sound.AuthPlaySelectively(base.Terminal.m_SuccessfulLiftUsageSound, sender, 10f, true);
					if (!string.IsNullOrEmpty(base.Terminal.m_SuccessfulUseQuestEventId))
					{
						Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(base.Terminal.m_SuccessfulUseQuestEventId));
					}
				}
				else if (base.Terminal.Lockable.AuthTryToSetLockStateBySender(false, sender))
				{
					base.Terminal.Sound.CmdPlay(base.Terminal.m_UnlockSound, 10f, true, false);
					base.Terminal.ShowPopupViaRpc(base.Terminal.m_UnlockBubble, 1.5f);
				}
				else
				{
					// The unlock was refused: play the key-required sound and popup, and raise the
					// optional locked-use quest event.
					base.Terminal.Sound.CmdPlay(base.Terminal.m_RequiredKeySound, 10f, true, false);
					base.Terminal.ShowPopupViaRpc(base.Terminal.m_RequiredKeyBubbleId, 1.5f);
					if (!string.IsNullOrEmpty(base.Terminal.m_TryingToUseLockedQuestEventId))
					{
						Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(base.Terminal.m_TryingToUseLockedQuestEventId));
					}
				}
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				base.Terminal.ColorChanger.MaterialMainColor = base.Terminal.m_ActiveColor;
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				base.Terminal.ColorChanger.MaterialMainColor = base.Terminal.m_ActiveColor;
			}

			private void Teleport(Player player)
			{
				player.Windows.OpenOrQueueWindow(WindowType.BlackScreen);
				base.Terminal.StartCoroutine(this.Teleporting(player));
			}

			/// <summary>
			/// The player's camera is reset 0.8 s after the black screen opens. The player is then
			/// moved to the destination position and keeps its current rotation. The black screen
			/// closes another 0.8 s later, about 1.6 s in all.
			/// </summary>
			private IEnumerator Teleporting(Player player)
			{
				yield return new WaitForSeconds(0.8f);
				if (CameraMovement.instance != null)
				{
					CameraMovement.instance.ResetPosition();
				}
				SetTransformCmd cmd = new SetTransformCmd
				{
					Position = base.Terminal.m_DestinationPoint.position,
					Rotation = player.transform.rotation
				};
				player.SendCommand(cmd);
				yield return new WaitForSeconds(0.8f);
				player.Windows.CloseOrQueueWindow(WindowType.BlackScreen);
			}
		}

		/// <summary>
		/// CreateInitialData looks up the name of this enum value as a state id, so its member
		/// names must match the Ids Inactive and Active.
		/// </summary>
		[SerializeField]
		[Header("Main fields")]
		private LiftState m_InitialState;

		[SerializeField]
		private Transform m_DestinationPoint;

		[SerializeField]
		private string m_HintText;

		/// <summary>
		/// Optional; when it is unset, HintTransform falls back to the terminal's own transform.
		/// </summary>
		[SerializeField]
		private Transform m_HintTransformNullable;

		[Space]
		[SerializeField]
		private Color m_InactiveColor;

		[SerializeField]
		private Color m_ActiveColor;

		[SerializeField]
		[Header("Bubbles and sounds")]
		private string m_RequiredPowerBubbleId;

		[SerializeField]
		private string m_RequiredPowerSound;

		[SerializeField]
		private string m_SuccessfulLiftUsageSound;

		[Space]
		[SerializeField]
		private string m_RequiredKeySound;

		[SerializeField]
		private string m_RequiredKeyBubbleId;

		[Space]
		[SerializeField]
		private string m_UnlockSound;

		[SerializeField]
		private string m_UnlockBubble;

		[SerializeField]
		[Header("Quest events")]
		private string m_TryingToUseNoPowerQuestEventId;

		[SerializeField]
		private string m_TryingToUseLockedQuestEventId;

		[SerializeField]
		private string m_SuccessfulUseQuestEventId;

		private MaterialColorChanger m_ColorChanger;

		private LockableBehaviour m_Lockable;

		/// <summary>
		/// Calls GetComponent only while the cached field is empty, then stores the result for
		/// later calls.
		/// </summary>
		private MaterialColorChanger ColorChanger
		{
			get
			{
				LiftTerminal liftTerminal = this;
				MaterialColorChanger materialColorChanger = this.m_ColorChanger ?? this.GetComponent<MaterialColorChanger>();
				MaterialColorChanger result = materialColorChanger;
				liftTerminal.m_ColorChanger = materialColorChanger;
				return result;
			}
		}

		private LockableBehaviour Lockable
		{
			get
			{
				LiftTerminal liftTerminal = this;
				LockableBehaviour lockableBehaviour = this.m_Lockable ?? this.GetComponent<LockableBehaviour>();
				LockableBehaviour result = lockableBehaviour;
				liftTerminal.m_Lockable = lockableBehaviour;
				return result;
			}
		}

		public override string HintText
		{
			get
			{
				return this.m_HintText;
			}
		}

		public override Transform HintTransform
		{
			get
			{
				return this.m_HintTransformNullable ?? this.transform;
			}
		}

		/// <summary>
		/// Builds new state instances on each access, keyed by their Id, so the strings Inactive
		/// and Active name them.
		/// </summary>
		protected override Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> StatesRegisterCreator
		{
			get
			{
				NewTerminalState<LiftTerminal> value = new Inactive(this);
				NewTerminalState<LiftTerminal> value2 = new Active(this);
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

		/// <summary>
		/// Runs base initialization first, then selects the configured initial state by name.
		/// </summary>
		public override void CreateInitialData()
		{
			base.CreateInitialData();
			this.SetInitalState(this.GetStateById(this.m_InitialState.ToString()));
		}

		/// <summary>
		/// Switches only from Inactive, so repeated power-on calls do nothing.
		/// </summary>
		public void CmdPowerOn()
		{
			if (base.State.IsEqual(this.InactiveState))
			{
				this.CmdSetState(this.ActiveState);
			}
		}

		public void CmdPowerOff()
		{
			if (base.State.IsEqual(this.ActiveState))
			{
				this.CmdSetState(this.InactiveState);
			}
		}

		/// <summary>
		/// Flips between the two states; if the current state is neither one, nothing happens.
		/// </summary>
		public void CmdToggle()
		{
			if (base.State.IsEqual(this.InactiveState))
			{
				this.CmdSetState(this.ActiveState);
			}
			else if (base.State.IsEqual(this.ActiveState))
			{
				this.CmdSetState(this.InactiveState);
			}
		}
	}
}
