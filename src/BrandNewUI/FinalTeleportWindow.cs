/*
 * Builds an input mapping set that, while registered, sends most input actions to a shared no-op
 * handler and passes only a few to the player: quick accept, left action, rotation, keyboard
 * movement, move-to-cursor and sprint. OnInit creates the set, subscribes to the controller's
 * MoveDirection value and hooks the window's Opened event. OnEnable and OnDisable register and
 * unregister the set. When the window opens, the player is moved from Hub or Bunker to Outside,
 * stood up, has regen turned off and god mode turned on, and the UI root's other children are
 * switched off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
	public class FinalTeleportWindow : PlayerUIBehaviour
	{
		private IWindow m_Window;
		/// <summary>
		/// Radius below which stick input is ignored; it is compared with a squared magnitude, so
		/// 0.1 becomes 0.01.
		/// </summary>
		private const float GPadLookingDirectionRememberingThreshold = 0.1f;
		private bool m_RightStickIsActive;
		private MappingSet m_Mappings;

		private IWindow Window
		{
			get
			{
				// Caches the IWindow component lazily; GetComponent runs again only while the
				// cached value is still null.
				var win = m_Window ?? GetComponent<IWindow>();
				m_Window = win;
				return win;
			}
		}

		private Vector2 LookingDirection { get; set; }

		protected override void OnUpdate()
		{
		}

		protected override void OnInit()
		{
			var actions = new Dictionary<InputAction, Action<InputKeyActionType>>();
			// Every action except IndicatorPanelInvoke (and None, which has no stack) gets a no-op handler first, so this mapping
			// set swallows all other input while registered.
			foreach (InputAction a in Enum.GetValues(typeof(InputAction)))
				if (a != InputAction.IndicatorPanelInvoke && a != InputAction.None)
					actions.Add(a, m_EmptyDelegate);

			// Accepts on the Down press only; Hold and Up are ignored.
			actions[InputAction.QuickAction] = type =>
			{
				if (type == InputKeyActionType.Down)
					Player.Input_OnQuickAccept();
			};

			// Down starts the left action and Hold continues it, while Up cancels the attack
			// through Player.Control.
			actions[InputAction.LeftAction] = type =>
			{
				switch (type)
				{
					case InputKeyActionType.Down:
						Player.Input_OnLeftActionDown();
						break;
					case InputKeyActionType.Hold:
						Player.Input_OnLeftActionHold();
						break;
					case InputKeyActionType.Up:
						Player.Control.Input_OnAttackCancel();
						break;
				}
			};

			actions[InputAction.RotateLeft] = type =>
			{
				if (type != InputKeyActionType.Down)
					return;
				Player.Input_OnRotateLeft();
			};

			actions[InputAction.RotateRight] = type =>
			{
				if (type != InputKeyActionType.Down)
					return;
				Player.Input_OnRotateRight();
			};

			// Keyboard only: each held key adds one unit on its axis to the current MoveDirection
			// and renormalizes it, with y forced to 0. Holding Up and Right takes (0,0,0) to
			// (0,0,1) to (1,0,1), which normalizes to about (0.707,0,0.707). Up and Down together
			// cancel to zero, and Unity normalizes that to the zero vector.
			actions[InputAction.Up] = type =>
			{
				if (type != InputKeyActionType.Hold)
					return;
				if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
					return;

				var mdir = Player.Control.MoveDirection;
				mdir = new Vector3(mdir.x, 0, mdir.z + 1);
				Player.Control.MoveDirection = mdir.normalized;
			};

			actions[InputAction.Down] = type =>
			{
				if (type != InputKeyActionType.Hold)
					return;
				if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
					return;

				var mdir = Player.Control.MoveDirection;
				mdir = new Vector3(mdir.x, 0, mdir.z - 1);
				Player.Control.MoveDirection = mdir.normalized;
			};

			actions[InputAction.Right] = type =>
			{
				if (type != InputKeyActionType.Hold)
					return;
				if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
					return;

				var mdir = Player.Control.MoveDirection;
				mdir = new Vector3(mdir.x + 1, 0, mdir.z);
				Player.Control.MoveDirection = mdir.normalized;
			};

			actions[InputAction.Left] = type =>
			{
				if (type != InputKeyActionType.Hold)
					return;
				if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
					return;

				var mdir = Player.Control.MoveDirection;
				mdir = new Vector3(mdir.x - 1, 0, mdir.z);
				Player.Control.MoveDirection = mdir.normalized;
			};

			// Turns RotateAngle, in degrees, into a unit XZ direction with sin on x and cos on z,
			// so 0° gives (0,0,1) and 90° gives (1,0,0).
			actions[InputAction.MoveToCursor] = type =>
			{
				if (type != InputKeyActionType.Hold)
					return;

				var ra = Player.Control.RotateAngle;
				Player.Control.MoveDirection = new Vector3(Mathf.Sin(ra * Mathf.Deg2Rad), 0,
					Mathf.Cos(ra * Mathf.Deg2Rad)).normalized;
			};

			// Sets Sprint to true on every Hold; no handler here ever sets it back to false.
			actions[InputAction.Sprint] = type =>
			{
				if (type != InputKeyActionType.Hold)
					return;

				Player.Control.Sprint = true;
			};

			// The subscribed 2D value (x, y) is placed on the ground plane as (x, 0, y).
			m_Mappings = new MappingSet("FinalTeleport", actions);
			MappingController.SubscribeToValue(SubscribedValueType.MoveDirection,
				dir => { Player.Control.MoveDirection = new Vector3(dir.x, 0, dir.y); });

			// Removed again in OnUninit so the window keeps no handler after teardown.
			Window.Opened += OnOpened;
		}

		protected override void OnUninit()
		{
			Window.Opened -= OnOpened;
		}

		/// <summary>
		/// Saves the current direction first. The else branch therefore keeps the present direction
		/// rather than an older one. Input of (0.05, 0.05) has sqrMagnitude 0.005, which is under
		/// 0.01, so the direction stays the same and the right-stick flag is cleared. The flag is
		/// set only for input above the threshold that comes from a gamepad.
		/// </summary>
		private void SetLookingDirection(Vector2 dir)
		{
			m_LastLookingDirection = LookingDirection;

			if (dir.sqrMagnitude > GPadLookingDirectionRememberingThreshold * GPadLookingDirectionRememberingThreshold)
			{
				LookingDirection = dir.normalized;
				if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
				{
					m_RightStickIsActive = true;
				}
			}
			else
			{
				LookingDirection = m_LastLookingDirection.normalized;
				m_RightStickIsActive = false;
			}
		}

		private void OnEnable()
		{
			// The null-conditional skips registration when no MappingController is available.
			MappingController?.RegisterMapping(m_Mappings);
		}

		private void OnDisable()
		{
			MappingController?.UnregisterMapping(m_Mappings);
		}

		/// <summary>
		/// Environment change, standing, regen and god mode are all applied before the UI children
		/// are switched.
		/// </summary>
		private void OnOpened()
		{
			if (Player.Environment == PlayerEnv.Hub || Player.Environment == PlayerEnv.Bunker)
				Player.AuthChangeEnvironment(PlayerEnv.Outside);
			Player.Control.TrySetStanding();
			Player.AuthRegen(false);
			Player.SetGodMode(true);

			// Passes false, with this window and the camera, windows, input, selector and other-UI
			// roots as the exceptions.
			PlayerUIRoot.ActivateChildExcept(false, this, PlayerUIRoot.CameraMovement, PlayerUIRoot.WindowsRoot,
				PlayerUIRoot.PlayerInputController, PlayerUIRoot.Selector, PlayerUIRoot.OtherUIRoot);
		}

		/// <summary>
		/// One shared no-op handler, used for every action that this set swallows.
		/// </summary>
		private readonly Action<InputKeyActionType> m_EmptyDelegate = a => { };
		private Vector2 m_LastLookingDirection = Vector2.zero;
	}
}
