/*
 * Turns the local player's mapped input into per-frame control state. OnInit registers a
 * MappingSet whose handlers set fields or call methods on Player and Player.Control, and
 * subscribes to the looking and move direction values from MappingController. Each OnUpdate
 * derives the aim point, facing angle, move intensity and move angle in that order, then calls
 * Player.AuthUpdateControls. It then schedules an end-of-frame reset of MoveDirection, the action
 * flags and Sprint, so held actions must set them again every frame.
 */
using System;
using System.Collections;
using UnityEngine;
using JetBrains.Annotations;
using UnityEngine.Profiling;

namespace BrandNewUI
{
    /// <summary>
    /// Player input mappings controller
    /// </summary>
    // ReSharper disable once PartialTypeWithSinglePart
    // ReSharper disable once CheckNamespace
    public class PlayerInputController : PlayerUIBehaviour 
	{
		#pragma warning disable 0649
		[SerializeField]
		private LayerMask m_InteracteMask;
		[SerializeField]
		private LayerMask m_AimMask;
		
		#pragma warning restore 0649
		
		private const float GamePadAimPointLength = 300;
		/// <summary>
		/// Compared squared against sqrMagnitude, so the cutoff is 0.01: a stick at (0.05, 0.05)
		/// gives 0.005 and counts as released.
		/// </summary>
		private const float GPadLookingDirectionRememberingThreshold = 0.1f;

		private MappingSet m_Mappings;
		
		private float m_MoveIntensity;
		
		private bool m_RightStickIsActive;
		private Vector2 m_LastLookingDirection = Vector2.zero;
		
		private Vector2 LookingDirection { get; set; }

		protected override void OnInit()
		{
			#region MappingActions
			void OnLMBChanged(InputKeyActionType type)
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
			}
			
			// Moves toward the current facing: a RotateAngle of 90 gives (1, 0, 0), and 0 gives
			// (0, 0, 1).
			void OnMover(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Hold)
					return;

				var angle = Player.Control.RotateAngle;
				Player.Control.MoveDirection = 
					new Vector3(
							Mathf.Sin(angle * Mathf.Deg2Rad), 
							0, 
							Mathf.Cos(angle * Mathf.Deg2Rad))
						.normalized;
			}
			
			void OnUp(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Hold)
					return;
						
				// Keyboard only; with a gamepad, OnMoveDirection sets the whole vector from the
				// stick.
				if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
					return;
						
				var dir = Player.Control.MoveDirection;
				// Adds to whatever the other direction keys set this frame and renormalizes, so Up
				// and Right held together give (0.707, 0, 0.707) in either order. The end-of-frame
				// reset keeps the vector from building up across frames.
				dir = new Vector3(dir.x, 0, dir.z + 1);

				Player.Control.MoveDirection = dir.normalized;
			}

			void OnDown(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Hold)
					return;
						
				if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
					return;
						
				var dir = Player.Control.MoveDirection;
				dir = new Vector3(dir.x, 0, dir.z - 1);

				Player.Control.MoveDirection = dir.normalized;
			}

			void OnRight(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Hold)
					return;
						
				if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
					return;
						
				var dir = Player.Control.MoveDirection;
				dir = new Vector3(dir.x + 1, 0, dir.z);

				Player.Control.MoveDirection = dir.normalized;
			}
						
			void OnLeft(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Hold)
					return;
						
				if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
					return;

				var dir = Player.Control.MoveDirection;
				dir = new Vector3(dir.x - 1, 0, dir.z);
						
				Player.Control.MoveDirection = dir.normalized;
			}
						
			void OnRMBChanged(InputKeyActionType type)
			{
				switch (type)
				{
					case InputKeyActionType.Down:
						Player.Control.SecondaryAttackDown();
						break;
					case InputKeyActionType.Hold:
						// Hold sets the flag every frame because ResetPlayersInputFields clears it
						// at the end of each frame.
						Player.Control.RightActionInput = true;
						break;
					case InputKeyActionType.Up:
						Player.Control.SecondaryAttackUp();
						break;
				}
			}

			void OnSprintChanged(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Hold)
					return;
				
				Player.Control.Sprint = true;
			}

			void OnQChanged(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Down)
					return;

				Player.Input_OnRotateRight();
			}

			void OnEChanged(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Down)
					return;

				Player.Input_OnRotateLeft();
			}

			void OnLockTargetChange(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Down)
					return;

				// Only raises a request flag on TargetLockController; the lock is not toggled
				// here.
				Player.TargetLockController.WantsToToggleLock = true;
			}

			void OnNextTarget(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Down)
					return;

				Player.TargetLockController.WantsToPickNextTarget = true;
			}

			void OnEnterChanged(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Down)
					return;

				Player.Input_OnAccept();
			}

			void OnLMBAlwaysChanged(InputKeyActionType type)
			{
				switch (type)
				{
					case InputKeyActionType.Down:
						Player.Control.Input_OnAttack();
						break;
					case InputKeyActionType.Hold:
						Player.Control.LeftActionInput = true;
						break;
					case InputKeyActionType.Up:
						Player.Control.Input_OnAttackCancel();
						break;
				}
			}

			void OnQuickThrow(InputKeyActionType type)
			{
				if (type != InputKeyActionType.Down)
					return;

				Player.Input_OnQuickAccept();
			}
			#endregion

			// The set is registered under the name PlayerInput, and OnUninit unregisters this same
			// instance.
			m_Mappings = new MappingSet(
				"PlayerInput",
				new System.Collections.Generic.Dictionary<InputAction, Action<InputKeyActionType>>
				{
					{InputAction.Up, OnUp},
					{InputAction.Down, OnDown},
					{InputAction.Right, OnRight},
					{InputAction.Left, OnLeft},
					{InputAction.MoveToCursor, OnMover},
					{InputAction.LeftAction, OnLMBChanged},
					{InputAction.RightAction, OnRMBChanged},
					{InputAction.Sprint, OnSprintChanged},
					{InputAction.RotateRight, OnQChanged},
					{InputAction.RotateLeft, OnEChanged},
					{InputAction.LockTarget, OnLockTargetChange},
					{InputAction.PickNextTarget, OnNextTarget},
					{InputAction.Accept, OnEnterChanged},
					{InputAction.Attack, OnLMBAlwaysChanged},
					{InputAction.Console, OpenConsole},
					{InputAction.QuickAction, OnQuickThrow},
				});

			MappingController.RegisterMapping(m_Mappings);

			MappingController.SubscribeToValue(SubscribedValueType.LookingDirection, OnLookingRotation);
			MappingController.SubscribeToValue(SubscribedValueType.MoveDirection, OnMoveDirection);
		}
		
		protected override void OnUninit()
		{
			if (MappingController != null && m_Mappings != null)
			{
				MappingController.UnregisterMapping(m_Mappings);
			}

			MappingController.UnsubscribeToValue(SubscribedValueType.LookingDirection, OnLookingRotation);
			MappingController.UnsubscribeToValue(SubscribedValueType.MoveDirection, OnMoveDirection);
		}

		private void OnLookingRotation(Vector2 dir)
		{
			// The direction from before this update is kept, and it stays in place when the new
			// input falls under the threshold.
			m_LastLookingDirection = LookingDirection;
			if (dir.sqrMagnitude > GPadLookingDirectionRememberingThreshold * GPadLookingDirectionRememberingThreshold)
			{
				LookingDirection = dir.normalized;
				
				// The right stick is marked active only on a gamepad. UpdateRotateAngle then aims
				// with LookingDirection instead of turning toward the move direction.
				if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
					m_RightStickIsActive = true;

			}
			else
			{
				LookingDirection = m_LastLookingDirection.normalized;
				m_RightStickIsActive = false;
			}
		}

		private void OnMoveDirection(Vector2 dir)
		{
			// Stick x and y map to world x and z, and the y of the move vector stays 0.
			Player.Control.MoveDirection = new Vector3(dir.x, 0, dir.y);
		}
		
		protected override void OnUpdate()
		{
			using (new ProfilerSample("PlayerInputController"))
			{
				// Order matters: UpdateRotateAngle reads the AimPoint computed just before it.
				UpdateAimPoint();
				UpdateRotateAngle();
			
				UpdateMoveIntensity();
				UpdateMoveAngle();

				using (new ProfilerSample("Player.AuthUpdateControls"))
				{
					Player.AuthUpdateControls();
				}

				// A new coroutine is started each frame and clears the per-frame inputs after all
				// of this frame's Update work.
				StartCoroutine(ExecuteAtTheEndOfFrame(ResetPlayersInputFields));
			}
		}

		/// <summary>
		/// Update move intensity
		/// </summary>
		private void UpdateMoveIntensity()
		{
			// Ramps by 4 per second toward 1 while any move direction is set, and back toward 0
			// otherwise. At 60 fps each frame adds about 0.067, so full intensity takes 0.25 s.
			m_MoveIntensity =
				Mathf.Clamp01(m_MoveIntensity + (Time.deltaTime * (Player.Control.MoveDirection.sqrMagnitude != 0 ? 4 : -4)));
			Player.Control.MoveIntensity = m_MoveIntensity;
		}

		/// <summary>
		/// Player view angle controller
		/// </summary>
		private void UpdateRotateAngle()
		{
			// A gamepad player who moves without using the right stick faces the move direction.
			// MoveAngle here is the value from the previous frame's UpdateMoveAngle, which runs
			// after this method.
			if (MappingController.CurrentInputDevice == InputDeviceType.GamePad &&
			    Player.Control.MoveDirection.sqrMagnitude > GPadLookingDirectionRememberingThreshold * GPadLookingDirectionRememberingThreshold &&
			    m_RightStickIsActive == false)
			{
				Player.Control.RotateAngle = Player.Control.MoveAngle;
				var lookingDir = new Vector2(Player.Control.MoveDirection.x, Player.Control.MoveDirection.z);
				LookingDirection = lookingDir.normalized;
				return;
			}
			
			var mouse = Vector2.zero;

			switch (MappingController.CurrentInputDevice)
			{
				case InputDeviceType.Keyboard:
					// With the keyboard, the facing comes from the screen-space offset between the
					// player and the aim point.
					mouse = (Vector2) (PlayerUIRoot.CameraMovement.cam.WorldToScreenPoint(Player.Control.AimPoint) -
					        PlayerUIRoot.CameraMovement.cam.WorldToScreenPoint(Player.Position));
					break;
				case InputDeviceType.GamePad:
					mouse = LookingDirection;
					break;
			}

			Player.Control.LookDirection = new Vector3(mouse.x, 0, mouse.y);

			// The angle is measured from +y toward +x. Atan covers only -90..90, so a negative y
			// adds 180: (1, -1) gives -45 + 180 = 135, while (-1, 1) stays at -45. A zero vector
			// makes 0/0, a NaN that is stored as 0.
			var angle = Mathf.Atan(mouse.x / mouse.y) * Mathf.Rad2Deg;

			if (mouse.y < 0)
				angle += 180;

			Player.Control.RotateAngle = float.IsNaN(angle) ? 0 : angle;
		}

		/// <summary>
		/// Player move angle
		/// </summary>
		private void UpdateMoveAngle()
		{
			// Same angle rule on the XZ plane, then wrapped into 0..360. (-1, 0, 1) gives -45,
			// stored as 315; (0, 0, -1) gives 0 + 180 = 180; no movement gives NaN, stored as 0.
			float angle = Mathf.Atan(Player.Control.MoveDirection.x / Player.Control.MoveDirection.z) * Mathf.Rad2Deg;
			if (Player.Control.MoveDirection.z < 0)
				angle += 180;

			if (angle < 0) angle += 360;

			Player.Control.MoveAngle = float.IsNaN(angle) ? 0 : angle;
		}
		
		/// <summary>
		/// Aim calculation system
		/// </summary>
		private void UpdateAimPoint()
		{
			var aimScreenPoint = Vector2.zero;
			
			switch (MappingController.CurrentInputDevice)
			{
				case InputDeviceType.Keyboard:
					aimScreenPoint = (Vector2) Input.mousePosition;
					break;
				case InputDeviceType.GamePad:
					// The gamepad aims at a screen point offset from the center along
					// LookingDirection by half the screen height minus 20 pixels. On a
					// 1080-pixel-high screen that is 520 pixels; the division is integer.
					var lookingLength = Screen.height / 2 - 20;
					var lookingX = Screen.width / 2 + LookingDirection.x * (lookingLength);
					var lookingY = Screen.height / 2 + LookingDirection.y * (lookingLength);

					aimScreenPoint = new Vector3(lookingX, lookingY);
					break;	
			}
			
			// Casts up to 100 units against m_AimMask. On a miss the out RaycastHit stays default,
			// so AimPoint becomes the world origin.
			Physics.Raycast(PlayerUIRoot.CameraMovement.cam.ScreenPointToRay(aimScreenPoint), out var hits, 100f, m_AimMask);
			Player.Control.AimPoint = hits.point;
		}
		
		/// <summary>
		/// Clears the values that handlers and the stick callback set anew each frame, so a
		/// released key or stick leaves them off.
		/// </summary>
		private void ResetPlayersInputFields()
		{
			using (new ProfilerSample("ResetPlayersInputFields"))
			{
				Player.Control.MoveDirection = (Vector3.zero).normalized;
				Player.Control.RightActionInput = false;
				Player.Control.LeftActionInput = false;
				Player.Control.Sprint = false;
			}
		}

		IEnumerator ExecuteAtTheEndOfFrame(Action action)
		{
			// WaitForEndOfFrame resumes after the frame's rendering, so the action runs after
			// every Update and LateUpdate.
			yield return new WaitForEndOfFrame();
			action?.Invoke();
		}
		
		private void OpenConsole([UsedImplicitly] InputKeyActionType type)
		{
            // The console opens only in the editor, in a debug build, or when the cheat signature
            // check passes.
            if (Application.isEditor || Debug.isDebugBuild || BuildProperties.CheckCheatSignature() == BuildProperties.CheatSignature.SignatureCorrect)
            {
	            Player.Windows.OpenOrQueueWindow(WindowType.Console);
            }
		}
	}
}
