/*
 * Shows and hides the player's toolbar menu and keeps its input mappings in step with it. A main
 * mapping set toggles the menu from a gamepad. On keyboard, each update opens the menu when the
 * mouse enters a check rectangle and closes it when the mouse leaves and no child menu is open.
 * Whenever the menu opens, a back mapping set is registered so Back, the inventory toggle, or a
 * left action outside the rectangle can close it, and each close path unregisters that set. The
 * whole GameObject is hidden while a window is open or the player is in Summer or Space, and
 * ActiveChanged is raised on every change.
 */
using System;
using System.Linq;
using NetObjects;
using UnityEngine;

namespace BrandNewUI
{
	public class ToolbarController : PlayerUIBehaviour
	{
		[SerializeField]
		private AbstractToolUIMenu m_RootMenu;

		[SerializeField]
		private RectTransform m_MouseCheckRect;

		[SerializeField]
		private GameObject m_SquareButtonOutline;

		[SerializeField]
		private KeyHint m_SquareButton;

		[SerializeField]
		private ToolbarButtonHider m_MapHider;

		private MappingSet m_Mappings;

		private MappingSet m_BackMappings;

		private bool m_MouseInRect;

		/// <summary>
		/// Built on first use; holds only the ToolBar toggle, which is handled in OnToggle.
		/// </summary>
		private MappingSet Mappings => m_Mappings ?? (m_Mappings = new MappingSet("ToolbarController_Main", new global::System.Collections.Generic.Dictionary<InputAction, Action<InputKeyActionType>>
		{
			{
				InputAction.ToggleToolBar,
				OnToggle
			}
		}));

		/// <summary>
		/// Built on first use and registered only while the root menu is open; two of the three
		/// actions share OnBack.
		/// </summary>
		private MappingSet BackMappings => m_BackMappings ?? (m_BackMappings = new MappingSet("ToolbarController_Back", new global::System.Collections.Generic.Dictionary<InputAction, Action<InputKeyActionType>>
		{
			{
				InputAction.Back,
				OnBack
			},
			{
				InputAction.ToggleInventoryMode,
				OnBack
			},
			{
				InputAction.LeftAction,
				OnLeftActionBack
			}
		}));

		/// <summary>
		/// True only when both this GameObject is active and the root menu is open.
		/// </summary>
		public bool IsActive => base.gameObject.activeSelf && m_RootMenu.Active;

		/// <summary>
		/// Starts with an empty handler, so SetActive can raise the event without a null check.
		/// </summary>
		public event Action<bool> ActiveChanged = delegate
		{
		};

		protected void Awake()
		{
			// Starts hidden; OnInit shows it.
			SetActive(active: false);
		}

		private void OnEnable()
		{
			if (!Initialized)
			{
				return;
			}
			// Re-enabling in Summer hides the toolbar again immediately.
			if (base.Player.Environment == PlayerEnv.Summer)
			{
				SetActive(active: false);
			}
			RegisterMapping();
			// The outline is shown only while the menu is opened through Toggle, so each enable
			// resets it.
			m_SquareButtonOutline.SetActive(false);
		}

		private void OnDisable()
		{
			if (Initialized)
			{
				UnregisterMapping();
			}
		}

		private void OnWindowOpened()
		{
			SetActive(active: false);
			base.MappingController.UnregisterMapping(m_BackMappings);
		}

		private void OnWindowClosed()
		{
			// Shows the toolbar again only for a living player outside Summer and Space, the same
			// environments OnPlayerEnviromentChanged hides it in.
			if (!base.Player.Dead && base.Player.Environment != PlayerEnv.Summer && base.Player.Environment != PlayerEnv.Space)
			{
				SetActive(active: true);
			}
		}

		private void OnAnyChildCanceled()
		{
			m_MouseInRect = false;
			m_RootMenu.Close();
			m_SquareButtonOutline.SetActive(false);
			base.MappingController.UnregisterMapping(m_BackMappings);
		}

		private void OnToggle(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
			{
				return;
			}
			// Only a gamepad toggles here; on keyboard the menu is opened by hovering in
			// UpdateKeyboardInput.
			if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
			{
				Toggle();
			}
		}

		private void OnBack(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
			{
				return;
			}
			m_MouseInRect = false;
			m_RootMenu.Close();
			m_SquareButtonOutline.SetActive(false);
			base.MappingController.UnregisterMapping(m_BackMappings);
			// On keyboard, Back also opens the pause menu after closing the toolbar; on gamepad it
			// only closes.
			if (base.MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
			{
				base.PlayerUIRoot.PauseMenu.IsActive = true;
			}
			base.Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.BackAction, "Toolbar"));
		}

		private void OnLeftActionBack(InputKeyActionType type)
		{
			// A left action inside the check rectangle is ignored whatever its key type, so clicks
			// on the toolbar itself leave the menu open.
			if (!RectTransformUtility.RectangleContainsScreenPoint(m_MouseCheckRect, (Vector2)Input.mousePosition))
			{
				if (type != InputKeyActionType.Down)
				{
					return;
				}
				m_MouseInRect = false;
				m_RootMenu.Close();
				m_SquareButtonOutline.SetActive(false);
				base.MappingController.UnregisterMapping(m_BackMappings);
				base.Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.BackAction, "Toolbar"));
			}
		}

		protected override void OnInit()
		{
			SetActive(active: true);
			// includeInactive lets children that are hidden now still be initialised; the filter
			// skips this component.
			SelectableRootPlayerUIBehaviour[] componentsInChildren = GetComponentsInChildren<SelectableRootPlayerUIBehaviour>(includeInactive: true);
			foreach (SelectableRootPlayerUIBehaviour selectableRootPlayerUIBehaviour in from r in componentsInChildren
				where r != null && r != this
				select r)
			{
				selectableRootPlayerUIBehaviour.Init(base.Player, base.MappingController, Locator, base.PlayerUIRoot);
			}
			m_MapHider.Init(base.Player, base.MappingController, Locator, base.PlayerUIRoot);
			m_SquareButton.Init(base.MappingController);
			// Registered here too, because OnEnable registers only once Initialized is true.
			RegisterMapping();
			base.PlayerUIRoot.WindowsRoot.AnyWindowOpened += OnWindowOpened;
			base.PlayerUIRoot.WindowsRoot.AnyWindowClosed += OnWindowClosed;
			m_RootMenu.AnyChildCanceled += OnAnyChildCanceled;
			base.PlayerUIRoot.PlayerBuildingUI.BuildingStateActivateChanged += OnBuildingStateActivateChanged;
			base.Player.OnPlayerEnvironmentChange += OnPlayerEnviromentChanged;
		}

		private void OnBuildingStateActivateChanged(bool active)
		{
			if (active)
			{
				m_MouseInRect = false;
				m_SquareButtonOutline.SetActive(false);
				m_RootMenu.Close();
				base.MappingController.UnregisterMapping(m_BackMappings);
			}
		}

		public void Toggle()
		{
			// Toggle keeps the menu, the outline and the back mapping set in the same state.
			if (m_RootMenu.Active)
			{
				m_SquareButtonOutline.SetActive(false);
				m_RootMenu.Close();
				base.MappingController.UnregisterMapping(m_BackMappings);
			}
			else
			{
				m_SquareButtonOutline.SetActive(true);
				m_RootMenu.Open();
				base.MappingController.RegisterMapping(BackMappings);
			}
		}

		protected override void OnUpdate()
		{
			if (base.MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
			{
				UpdateKeyboardInput();
			}
		}

		private void UpdateKeyboardInput()
		{
			// Hover opening and closing pause while the building UI is active.
			if (base.PlayerUIRoot.PlayerBuildingUI.BuildingStateIsActive)
			{
				return;
			}
			if (RectTransformUtility.RectangleContainsScreenPoint(m_MouseCheckRect, (Vector2)Input.mousePosition))
			{
				m_MouseInRect = true;
				if (!m_RootMenu.Active)
				{
					m_RootMenu.Open();
					base.MappingController.RegisterMapping(BackMappings);
				}
				return;
			}
			// Leaving the rectangle closes the menu only when no child menu is active, so an open
			// submenu keeps the toolbar up.
			if (!m_RootMenu.AnyChildActive)
			{
				m_MouseInRect = false;
				if (m_RootMenu.Active)
				{
					m_RootMenu.Close();
					base.MappingController.UnregisterMapping(BackMappings);
				}
			}
		}

		protected override void OnUninit()
		{
			UnregisterMapping();
			base.PlayerUIRoot.WindowsRoot.AnyWindowOpened -= OnWindowOpened;
			base.PlayerUIRoot.WindowsRoot.AnyWindowClosed -= OnWindowClosed;
			m_RootMenu.AnyChildCanceled -= OnAnyChildCanceled;
			base.Player.OnPlayerEnvironmentChange -= OnPlayerEnviromentChanged;
		}

		protected void RegisterMapping()
		{
			if (Initialized)
			{
				base.MappingController.RegisterMapping(Mappings);
			}
		}

		protected void UnregisterMapping()
		{
			// MappingController is checked here as well, unlike in RegisterMapping, before
			// unregistering.
			if (Initialized && base.MappingController != null)
			{
				base.MappingController.UnregisterMapping(Mappings);
			}
		}

		private void OnPlayerEnviromentChanged(PlayerEnv prevEnv, PlayerEnv newEnv)
		{
			// Entering Summer or Space hides the toolbar, and leaving either shows it. A move from
			// Summer to Space stays hidden because the new environment is checked first.
			if (newEnv == PlayerEnv.Summer || newEnv == PlayerEnv.Space)
			{
				SetActive(active: false);
			}
			else if (prevEnv == PlayerEnv.Summer || prevEnv == PlayerEnv.Space)
			{
				SetActive(active: true);
			}
		}

		private void SetActive(bool active)
		{
			base.gameObject.SetActive(active);
			// Raised on every call, even when the active state did not change.
			this.ActiveChanged(active);
		}
	}
}
