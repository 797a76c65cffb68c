/*
 * Holds the player HUD's PlayerUIBehaviour children and hands them the shared player, mapping
 * controller and locator. Typed properties find a child lazily in m_Childs and cache it. Init
 * initializes every child component and records which children start active, so the tutorial flow
 * can hide and restore them. It also creates a small MappingSet that handles the release of the
 * left action. Update registers that set while the mouse pointer is over UI and unregisters it
 * when the pointer leaves; a switch to gamepad also unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using JetBrains.Annotations;

namespace BrandNewUI
{
    [UsedImplicitly]
    public class PlayerUIRoot : MonoBehaviour 
	{
		[SerializeField]
		private List<PlayerUIBehaviour> m_Childs = null;

		[SerializeField]
		private GameObject m_HideInPauseRoot;

		private Player m_Player;
		private MappingController m_MappingController;
		private bool m_Initialized;
		
		private ToolbarController m_Toolbar;
		private OtherUIRoot m_OtherUIRoot;
		private InventoryRoot m_InventoryRoot;
		private PauseMenu m_PauseMenu;
		private WindowsRoot m_WindowsRoot;
		private CameraMovement m_CameraMovement;
		private HintWindowController m_HintWindowController;
		private TrackedQuestHUD m_TrackedQuestHUD;
		private PlayerInputController m_PlayerInputController;
		private PlayerBuildingUIController m_PlayerBuildingUI;
		private Selector m_Selector;

        public ToolbarController Toolbar 
		{
			get
			{
				// The search repeats on each access while no match is found or the cached child
				// compares equal to null.
				if(m_Toolbar == null)
					m_Toolbar = GetChild<ToolbarController>();

				return m_Toolbar;
			}
		}
		public OtherUIRoot OtherUIRoot 
		{
			get
			{
				if(m_OtherUIRoot == null)
					m_OtherUIRoot = GetChild<OtherUIRoot>();

				return m_OtherUIRoot;
			}
		}
		public InventoryRoot InventoryRoot 
		{
			get
			{
				if(m_InventoryRoot == null)
					m_InventoryRoot = GetChild<InventoryRoot>();

				return m_InventoryRoot;
			}
		}
		public PauseMenu PauseMenu 
		{
			get
			{
				if(m_PauseMenu == null)
					m_PauseMenu = GetChild<PauseMenu>();

				return m_PauseMenu;
			}
		}
		public WindowsRoot WindowsRoot 
		{
			get
			{
				if(m_WindowsRoot == null)
					m_WindowsRoot = GetChild<WindowsRoot>();

				return m_WindowsRoot;
			}
		}
		public CameraMovement CameraMovement 
		{
			get
			{
				if(m_CameraMovement == null)
					m_CameraMovement = GetChild<CameraMovement>();

				return m_CameraMovement;
			}
		}
		public HintWindowController HintWindowController
		{
			get
			{
				if(m_HintWindowController == null)
					m_HintWindowController = GetChild<HintWindowController>();

				return m_HintWindowController;
			}
		}

        public TrackedQuestHUD TrackedQuestHUD
        {
            get
            {
                if (m_TrackedQuestHUD == null)
                    m_TrackedQuestHUD = GetChild<TrackedQuestHUD>();

                return m_TrackedQuestHUD;
            }
        }

		public PlayerInputController PlayerInputController
		{
			get
			{
				if (m_PlayerInputController == null)
					m_PlayerInputController = GetChild<PlayerInputController>();

				return m_PlayerInputController;
			}
		}

		public PlayerBuildingUIController PlayerBuildingUI
		{
			get
			{
				if(m_PlayerBuildingUI == null)
					m_PlayerBuildingUI = GetChild<PlayerBuildingUIController>();

				return m_PlayerBuildingUI;
			}
		}
		
		public Selector Selector
		{
			get
			{
				if(m_Selector == null)
					m_Selector = GetChild<Selector>();

				return m_Selector;
			}
		}

		public GlowController GlowController => CameraMovement.GlowController;
		
		private List<PlayerUIBehaviour> m_DefaultActive = new List<PlayerUIBehaviour>();

		/// <summary>
		/// Returns the first listed child of type T or a subclass, or null when there is none.
		/// </summary>
		private T GetChild<T>() where T: PlayerUIBehaviour
		{
			return m_Childs.FirstOrDefault(c => c is T) as T;
		}

		public void Init(LocalPlayerServiceLocator locator)
		{
			m_Player = locator.LocalPlayer;
			m_MappingController = locator.MappingController;
			
			// Built before any child initializes and before m_Initialized is set, so Update never
			// sees it missing.
			m_MappingData = new MappingSet(
				"PlayerUIRoot",
				new Dictionary<InputAction, Action<InputKeyActionType>>
				{
					{InputAction.LeftAction, t =>
					{
						// Only the release counts: it cancels the attack when the button comes up
						// while this set is registered.
						if (t == InputKeyActionType.Up)
						{
							m_Player.Control.Input_OnAttackCancel();
						}
					}}
				});

			// Every PlayerUIBehaviour on each listed child's GameObject is initialized, not just
			// the listed component. PlayerUIBehaviour.Init ignores a second call.
			foreach (var comp in m_Childs.SelectMany(x => x.GetComponents<PlayerUIBehaviour>()))
			{
				if (comp != null)
					comp.Init(m_Player,  m_MappingController, locator, this);
			}

			m_Initialized = true;

			m_MappingController.CurrentInputDeviceChanged += InputChanged;

			foreach (PlayerUIBehaviour t in m_Childs)
				if (t.gameObject.activeSelf)
					m_DefaultActive.Add(t);

			// The camera and window roots stay out of the list, so hiding the HUD for the tutorial
			// leaves them active.
			m_DefaultActive.Remove(CameraMovement);
			m_DefaultActive.Remove(WindowsRoot);

			// check tutorial state
			if (m_Player?.QuestSystem?.GetQuestById("Tutorial")?.QuestState == CompletionState.Inactive)
			{
				// Reached only when the tutorial quest exists and is Inactive; a missing quest
				// system or quest makes the comparison false.
				DeactivateHUDForSkipTutorWindow();
			}
		}
		
		public void HideAllUIForPauseMenu(bool hide)
		{
			// Passing true deactivates m_HideInPauseRoot, and false reactivates it.
			m_HideInPauseRoot.SetActive(hide == false);
		}

		/// <summary>
		/// Hide for quest logic on skip tutorial
		/// </summary>
		public void DeactivateHUDForSkipTutorWindow()
		{
			foreach (PlayerUIBehaviour t in m_DefaultActive)
				t.gameObject.SetActive(false);
		}
		
		
		/// <summary>
		/// Activate after skip tutorial
		/// </summary>
		public void ActivateHUDAfterSkipTutorial()
		{
			foreach (PlayerUIBehaviour t in m_DefaultActive)
				t.gameObject.SetActive(true); ;
		}

		private void OnDestroy()
		{
			if (m_Initialized)
				m_MappingController.CurrentInputDeviceChanged -= InputChanged;
		}

		private void InputChanged()
		{
			// Only a switch to gamepad drops the set. Switching back leaves it to Update, which
			// acts when the pointer state next changes.
			if (m_MappingController.CurrentInputDevice == InputDeviceType.GamePad)
			{
				m_MappingController.UnregisterMapping(m_MappingData);
			}
		}

		public void ActivateChildExcept(bool activate, params PlayerUIBehaviour[] exceptChilds)
		{
			foreach (var child in m_Childs)
			{
				// Children listed in exceptChilds keep their current active state.
				if(exceptChilds.Contains(child))
					continue;
				
				child.gameObject.SetActive(activate);
			}
		}

		private bool m_LastCheckPointerOverUIObject;
		private MappingSet m_MappingData;

		private void Update()
		{
			if (m_Initialized == false)
				return;

			// With a gamepad there is no pointer to track.
			if (m_MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
				return;
			
			var over = EventSystem.current.IsPointerOverGameObject();
			
			// Acts only when the pointer-over-UI state flips: entering UI registers the set once,
			// and leaving unregisters it.
			if (m_LastCheckPointerOverUIObject != over)
			{
				m_LastCheckPointerOverUIObject = over;
				if (m_LastCheckPointerOverUIObject)
				{
					m_MappingController.RegisterMapping(m_MappingData);
				}
				else
				{
					m_MappingController.UnregisterMapping(m_MappingData);
				}
			}
		}
	}
}
