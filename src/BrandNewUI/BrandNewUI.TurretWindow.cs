/*
 * Runs the window for controlling a turret. SetObjectUID resolves the turret. Opening the window
 * registers a mapping set that binds every input action except None, RotateLeft and RotateRight,
 * mostly to no-ops. Holding LeftAction or Attack fires through a throttled updater, and Back
 * closes the window. On each OnUpdate, the window turns the turret and the player toward the
 * control angle and keeps the player at the turret's seat. Closing the window returns the player
 * to the normal state and sets the turret to its empty state.
 */
using Transport;
using UnityEngine;
using NewNetMsg;

namespace BrandNewUI
{
	public class TurretWindow : PlayerUIBehaviour, IObjectWindow
	{
		public KeyValueStorage.UID ObjectUID { get; private set; }

		private IWindow Window
		{
			get
			{
				return this.m_Window = this.m_Window ?? base.GetComponent<IWindow>();
			}
		}

		public void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			this.ObjectUID = objectUID;
			this.m_TurretActivator = Locator.ObjectCreator.Get<TurretFinal>(this.ObjectUID);
		}

		protected override void OnUpdate()
		{
			if (this.m_TurretActivator == null)
			{
				return;
			}
			// Target yaw is the control angle plus the camera rotation. For example, 30 plus 45
			// gives 75 degrees. RotateTowards then moves at most 2 degrees from the player's
			// current rotation on each call.
			float num = this.Player.Control.RotateAngle + this.PlayerUIRoot.CameraMovement.Rotation;
			Quaternion rotation = Quaternion.RotateTowards(this.Player.transform.rotation, Quaternion.Euler(Vector3.up * num), 2f);
			// The three cached commands are reused, and their fields are overwritten before every
			// send.
			this.m_TurretCashedCmd.Position = this.m_TurretActivator.transform.position;
			this.m_TurretCashedCmd.Rotation = rotation;
			this.m_TurretCashedCmd.Receiver = (uint)this.m_TurretActivator.UID;
			this.m_TurretActivator.SendCommand<SetTransformCmd>(this.m_TurretCashedCmd);
			// The player is placed at the turret's PlayerPlace with the same rotation, so the two
			// turn together.
			this.m_PlayerCashedCmd.Position = this.m_TurretActivator.PlayerPlace.position;
			this.m_PlayerCashedCmd.Rotation = rotation;
			this.m_PlayerCashedCmd.Receiver = (uint)this.Player.UID;
			this.Player.SendCommand<SetTransformCmd>(this.m_PlayerCashedCmd);
		}

		protected override void OnInit()
		{
			System.Collections.Generic.Dictionary<InputAction, System.Action<InputKeyActionType>> dictionary = new System.Collections.Generic.Dictionary<InputAction, System.Action<InputKeyActionType>>();
			// Binding every action to a no-op swallows all input not handled below while this set
			// is registered.
			foreach (object obj in System.Enum.GetValues(typeof(InputAction)))
			{
				InputAction key = (InputAction)obj;
				if (key != InputAction.None)
				{
					dictionary.Add(key, delegate(InputKeyActionType _)
					{
					});
				}
			}
			// Holding the key drives the updater, which has a 0.15 interval, so shots are limited
			// by that interval rather than sent on every hold event.
			dictionary[InputAction.LeftAction] = delegate(InputKeyActionType type)
			{
				if (type == InputKeyActionType.Hold)
				{
					this.m_ShootUpdater.Update();
				}
			};
			// Attack shares the same fire handler as LeftAction.
			dictionary[InputAction.Attack] = dictionary[InputAction.LeftAction];
			dictionary[InputAction.Back] = delegate(InputKeyActionType type)
			{
				if (type == InputKeyActionType.Up)
				{
					this.Window.Close();
				}
			};
			// With these two removed, the set has no binding for the rotate actions.
			dictionary.Remove(InputAction.RotateLeft);
			dictionary.Remove(InputAction.RotateRight);
			this.m_Mappings = new MappingSet("Turret", dictionary);
			this.m_ShootUpdater = new PeriodicUpdater(new System.Action(this.UpdateShootInput), 0.15f);
			this.Window.Opened += new System.Action(this.OnWindowOpened);
			this.Window.Closed += new System.Action(this.OnWindowClosed);
		}

		protected override void OnUninit()
		{
			this.Window.Opened -= new System.Action(this.OnWindowOpened);
			this.Window.Closed -= new System.Action(this.OnWindowClosed);
		}

		private void UpdateShootInput()
		{
			// Each shot sends the player's current aim point to the turret.
			this.m_ShootCashedCmd.AimPoint = this.Player.Control.AimPoint;
			this.m_ShootCashedCmd.Receiver = (uint)this.m_TurretActivator.UID;
			this.m_TurretActivator.SendCommand<TurretAttackCmd>(this.m_ShootCashedCmd);
		}

		private void OnWindowOpened()
		{
			this.MappingController.RegisterMapping(this.m_Mappings);
		}

		private void OnWindowClosed()
		{
			// The mappings are unregistered even when no turret was resolved.
			this.MappingController.UnregisterMapping(this.m_Mappings);
			if (this.m_TurretActivator == null)
			{
				return;
			}
			this.Player.States.CmdNormal();
			this.m_TurretActivator.CmdSetState(this.m_TurretActivator.EmptyTurretState);
		}

		private TurretFinal m_TurretActivator;

		private MappingSet m_Mappings;

		private PeriodicUpdater m_ShootUpdater;

		private IWindow m_Window;

		private TurretAttackCmd m_ShootCashedCmd = new TurretAttackCmd();

		private SetTransformCmd m_TurretCashedCmd = new SetTransformCmd();

		private SetTransformCmd m_PlayerCashedCmd = new SetTransformCmd();
	}
}
