/*
 * Shows a choice between skipping and playing the tutorial, and acts on it once the world has been
 * generated. OnInit wires both buttons and the hosting SimpleWindow's open and close events, and
 * builds a mapping set that binds most gameplay actions to no-ops. Opening the window registers
 * that set, pins the player's health and satiety, and hides the HUD. Closing sends a close-window
 * command and reverses each of those steps. Either button records the choice for analytics, closes
 * the window and tells the player's tutorial whether it was skipped or started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NewNetMsg;

namespace BrandNewUI
{
	public class SkipTutorialWindow : SelectableRootPlayerUIBehaviour
	{
		[SerializeField]
		private OutlineSelectable m_Skip;

		[SerializeField]
		private OutlineSelectable m_Play;

		/// <summary>
		/// Filled on first use by the SimpleWindow property from the same GameObject.
		/// </summary>
		private SimpleWindow m_SimpleWindow;

		/// <summary>
		/// Built in OnInit; registered with the MappingController only between OnOpened and
		/// OnClosed.
		/// </summary>
		private MappingSet m_SkipTutorialMappings;

		private SimpleWindow SimpleWindow
		{
			get
			{
				if (m_SimpleWindow == null)
				{
					m_SimpleWindow = GetComponent<SimpleWindow>();
				}
				return m_SimpleWindow;
			}
		}

		protected override void OnInit()
		{
			// The root is initialised first because its OnAltRight, OnAltLeft and OnAccept are
			// bound as handlers in the set built below.
			base.Root.Init(base.MappingController);
			m_Skip.Submited += OnSkip;
			m_Play.Submited += OnPlay;
			SimpleWindow.Opened += OnOpened;
			SimpleWindow.Closed += OnClosed;
			// Toolbar, inventory, attack, chat, use, drop and plain up/down actions are mapped to
			// empty handlers, so in this set they do nothing.
			m_SkipTutorialMappings = new MappingSet("SkipTutorial_Default", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Back,
					delegate(InputKeyActionType t)
					{
						// Back counts as choosing Play, but only on key down; null is passed
						// because no selectable triggered it.
						if (t == InputKeyActionType.Down)
						{
							OnPlay(null);
						}
					}
				},
				{
					InputAction.ToggleToolBar,
					delegate
					{
					}
				},
				{
					InputAction.ToggleInventoryMode,
					delegate
					{
					}
				},
				{
					InputAction.Attack,
					delegate
					{
					}
				},
				{
					InputAction.Up,
					delegate
					{
					}
				},
				{
					InputAction.Down,
					delegate
					{
					}
				},
				{
					InputAction.Chat,
					delegate
					{
					}
				},
				{
					InputAction.AltRight,
					base.Root.OnAltRight
				},
				{
					InputAction.AltLeft,
					base.Root.OnAltLeft
				},
				{
					InputAction.Use,
					delegate
					{
					}
				},
				{
					InputAction.Drop,
					delegate
					{
					}
				},
				{
					InputAction.Right,
					delegate(InputKeyActionType t)
					{
						// Plain Right moves focus only when a gamepad is the current device; other
						// devices use AltRight.
						if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
						{
							base.Root.OnAltRight(t);
						}
					}
				},
				{
					InputAction.Left,
					delegate(InputKeyActionType t)
					{
						if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
						{
							base.Root.OnAltLeft(t);
						}
					}
				},
				{
					InputAction.Accept,
					base.Root.OnAccept
				}
			});
		}

		protected override void OnUninit()
		{
			m_Skip.Submited -= OnSkip;
			m_Play.Submited -= OnPlay;
			SimpleWindow.Opened -= OnOpened;
			SimpleWindow.Closed -= OnClosed;
		}

		protected override void OnUpdate()
		{
		}

		private void OnEnable()
		{
			// Does nothing until OnInit has run; after that, each enable puts focus on Play
			// without a sound.
			if (Initialized)
			{
				m_Play.Select(playSound: false);
			}
		}

		private void OnSkip(CustomSelectable a)
		{
			// Until the world is generated the press is ignored and the window stays open.
			if (Locator.World.Generated)
			{
				MainAnalytic.TutorialWindowUsed(base.Player, tutorialSkipped: true);
				SimpleWindow.Close();
				// The choice is logged with tutorialSkipped true, and the window is closed before
				// the tutorial is told it was skipped.
				base.Player.NewTutorial.OnTutorialSkipped();
			}
		}

		private void OnPlay(CustomSelectable a)
		{
			if (Locator.World.Generated)
			{
				MainAnalytic.TutorialWindowUsed(base.Player, tutorialSkipped: false);
				SimpleWindow.Close();
				base.Player.NewTutorial.OnTutorialStarted();
			}
		}

		private void OnOpened()
		{
			base.MappingController.RegisterMapping(m_SkipTutorialMappings);
			// The player's health and satiety are held fixed while the choice is pending; OnClosed
			// releases both.
			base.Player.Health.Fixed = true;
			base.Player.satiety.Fixed = true;
			base.PlayerUIRoot.DeactivateHUDForSkipTutorWindow();
		}

		private void OnClosed()
		{
			base.Player.Windows.SendCommand(new CloseWindowCmd());
			// Removing the set ends the no-op bindings made in OnInit.
			base.MappingController.UnregisterMapping(m_SkipTutorialMappings);
			base.PlayerUIRoot.ActivateHUDAfterSkipTutorial();
			base.Player.Health.Fixed = false;
			base.Player.satiety.Fixed = false;
		}

		protected override void WasSelected(CustomSelectable s)
		{
		}
	}
}
