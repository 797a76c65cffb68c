/*
 * Drives the in-game inventory screen for one player. It owns the input mapping sets for gamepad
 * and keyboard, reacts to selection and cursor changes on the shared selectable Root, and moves
 * items between inventory panels. Panels join through AddInventory, which subscribes to their
 * drag, activation and modifier-submit events. The most recently activated panels are kept on a
 * stack that quick transfers read. Every item move disables the panels involved, runs its pops and
 * puts inside a client transaction keyed by their UIDs, and re-enables the panels in both the
 * success and failure callbacks. Gamepad play adds a hold-to-move state around m_HoldedSlot, an
 * inventory mode toggled by holding a button, and a hold-to-drop gauge on the active slot's fill
 * image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrandNewUI
{
	/// <summary>
	/// OnInit builds the mapping sets, registers the permanent ones and subscribes to Root
	/// navigation events. OnUninit removes those same subscriptions, so the two methods must be
	/// changed together.
	/// </summary>
	public class InventoryRoot : SelectableRootPlayerUIBehaviour
	{
		/// <summary>
		/// Raised at the end of a gamepad hold move or a drag stack-or-swap with the destination
		/// panel and slot. It is also raised when a put failed and the slots were restored.
		/// </summary>
		public event Action<IInventoryUI,InventorySlotUI> MoveItemSuccessEnded = delegate(IInventoryUI a, InventorySlotUI b) {};

		/// <summary>
		/// Raised with the item when a gamepad hold or a mouse drag with an item begins;
		/// MoveItemStateDeactivated is raised when the hold or drag ends.
		/// </summary>
		public event Action<Item> MoveItemStateActivated = delegate(Item a) {};

		public event Action MoveItemStateDeactivated = delegate() {};

		/// <summary>
		/// Raised with true just before and false just after the pop and put sequence in
		/// StackOrSwapSlots.
		/// </summary>
		public event Action<bool> FrequentInventoryOperationStarted = delegate(bool a) {};

		/// <summary>
		/// Panels registered through AddInventory; the Contains checks keep each panel listed and
		/// subscribed once.
		/// </summary>
		private List<IInventoryUI> m_Inventories = new List<IInventoryUI>();

		[SerializeField]
		private PlayerInventoryUIController m_PlayerInventoryUI;

		[SerializeField]
		private PlayerInventoryHint m_PlayerInventoryHint;

		[SerializeField]
		private Vector2 m_DefaultInventoryHintPosition;

		[SerializeField]
		private GameObject m_InventoryModeHintsRoot;

		[SerializeField]
		private KeyHint m_ToggleInventoryModeHint;

		[SerializeField]
		private Image m_TriangleRim;

		private MappingSet m_InventoryAcceptMapping;

		private MappingSet m_StickMoveMappingHorizontal;

		private MappingSet m_StickMoveMappingVertical;

		private MappingSet m_OpenInventoryMapping;

		private MappingSet m_InventoryModeMappings;

		private MappingSet m_InventoryBaseNavigationMapping;

		private MappingSet m_QuickSlotMappings;

		/// <summary>
		/// Seconds without gamepad activity while the inventory hint is shown. Any Alt navigation
		/// event and any switch to gamepad reset it to 0.
		/// </summary>
		private float m_TimeFromLastInteractionGPad = 0f;

		private const float InactivityDelay = 5f;

		/// <summary>
		/// Last selectable under the player inventory panel, used to send selection back there when
		/// another panel closes.
		/// </summary>
		private CustomSelectable m_LastInventorySelectable;

		/// <summary>
		/// When set, gamepad inventory mode closes itself after five seconds without activity.
		/// </summary>
		[SerializeField]
		private bool m_IsHideInventoryHintOnGamepad;

		/// <summary>
		/// Seconds the toggle button must be held on gamepad to enter inventory mode; a shorter
		/// press swaps weapons instead.
		/// </summary>
		[SerializeField]
		private float m_InventoryModeThreshold = 0.7f;

		/// <summary>
		/// Hold timer for the toggle button; -1 means no hold is being measured.
		/// </summary>
		private float m_ToggleInventoryModeHoldTime = -1f;

		[Header("Drop management")]
		[SerializeField]
		private float m_DropSmallStackThreshold = 0.05f;

		[SerializeField]
		private float m_DropFullSlotThreshold = 0.7f;

		/// <summary>
		/// Drop hold timer in unscaled seconds; -1 means disarmed, and 0 or more means a drop hold
		/// is running.
		/// </summary>
		private float m_DropItemHoldTime = -1f;

		[Header("Quick Use")]
		public bool DoubleClickKeyToQuickUse = true;

		/// <summary>
		/// Largest gap in unscaled seconds between two presses of the same slot key that still
		/// counts as a quick use.
		/// </summary>
		[SerializeField]
		private float m_DoublePressThreshold = 0.5f;

		/// <summary>
		/// Unscaled time of the last slot-key press, compared with the next press of the same key.
		/// </summary>
		private float m_LastButtonPressTime = -1f;

		/// <summary>
		/// Number of the last slot key pressed; -1 means no first press is waiting.
		/// </summary>
		private int m_LastPressedKey = -1;

		/// <summary>
		/// Opened panels in activation order; Peek gives the latest, which PerformQuickTransfer
		/// uses as the destination.
		/// </summary>
		private RemovableStack<IInventoryUI> m_ActivatedInventories = new RemovableStack<IInventoryUI>();

		/// <summary>
		/// Cached coroutine host, read only through JobberYobber, which creates it on first use.
		/// </summary>
		private JobMaker m_JobberYobber;

		/// <summary>
		/// Accept places the held item and Back cancels the hold; this set is registered only while
		/// a gamepad hold is active.
		/// </summary>
		private MappingSet m_AcceptMoveItemMappings;

		/// <summary>
		/// Slot picked up with gamepad Accept. A non-null value marks the hold state and blocks
		/// drop, use and a second pickup.
		/// </summary>
		private InventorySlotUI m_HoldedSlot;

		private IInventoryUI m_HoldedInventoryController;

		/// <summary>
		/// Pointer position minus item position at drag start, so the item keeps its place under
		/// the cursor.
		/// </summary>
		private Vector2 m_DragOffset;

		public bool HasMultipleInventories
		{
			get
			{
				if (CurrentSelectable == null)
				{
					return false;
				}
				CustomSelectable customSelectable = Root.FindUp();
				CustomSelectable customSelectable2 = Root.FindDown();
				// True when either FindUp or FindDown on Root returns something other than the
				// current selectable; false with nothing selected. Many gamepad paths branch on
				// this value to choose between single-panel and multi-panel behaviour.
				return !CurrentSelectable.Equals(customSelectable) || !CurrentSelectable.Equals(customSelectable2);
			}
		}

		private JobMaker JobberYobber
		{
			get
			{
				JobMaker jobMaker = m_JobberYobber;
				// Creates the JobMaker on first access, named after this GameObject, and caches it
				// in m_JobberYobber.
				JobMaker jobMaker2 = (m_JobberYobber = jobMaker ?? JobMaker.CreateJobMakerWithOwner(base.gameObject.name));
				return jobMaker2;
			}
		}

		public Item DraggedItem { get; private set; }

		private InventorySlotUI SelectedSlot
		{
			get
			{
				// Null when the selected element has no InventorySlotUI.
				return CurrentSelectable.GetComponent<InventorySlotUI>();
			}
		}

		private InventorySlotUI ActiveSlot
		{
			get
			{
				return m_PlayerInventoryUI.GetActivePlayerSlot();
			}
		}

		private IInventoryUI SelectedInventoryController
		{
			get
			{
				// Panel that owns the current selectable, found by walking up the hierarchy; null
				// without a selection.
				return (!(CurrentSelectable != null)) ? null : CurrentSelectable.GetComponentInParent<IInventoryUI>();
			}
		}

		private IInventoryUI ActiveInventoryController
		{
			get
			{
				// Panel that owns the player's active slot, or null when there is no active slot.
				return (!(ActiveSlot != null)) ? null : ActiveSlot.GetComponentInParent<IInventoryUI>();
			}
		}

		private void Start()
		{
			// The hint starts hidden; gamepad inventory mode or cursor hover turns it on.
			m_PlayerInventoryHint.IsActive = false;
		}

		protected override void OnUpdate()
		{
			// Counts gamepad idle time only while the hint is up and the hide-on-gamepad option is
			// set.
			if (m_IsHideInventoryHintOnGamepad && base.MappingController.CurrentInputDevice == InputDeviceType.GamePad && m_PlayerInventoryHint.IsActive)
			{
				m_TimeFromLastInteractionGPad += Time.deltaTime;
				if (m_TimeFromLastInteractionGPad >= 5f)
				{
					// With a single panel open, ToggleInventoryMode finds the hint active, turns
					// inventory mode off and resets this timer.
					ToggleInventoryMode();
				}
			}
		}

		protected override void OnInit()
		{
			base.OnInit();
			m_PlayerInventoryUI.Init(base.Player, base.MappingController, Locator, base.PlayerUIRoot);
			m_PlayerInventoryUI.SetObjectUID(base.Player.Inventory.UID);
			m_PlayerInventoryHint.Init(base.Player, base.MappingController, Locator, base.PlayerUIRoot);
			m_PlayerInventoryHint.InventoryHintContentActivated += OnInventoryHintOpens;
			m_ToggleInventoryModeHint.Init(base.MappingController);
			// Registered by AcceptOrHoldItem when a hold starts and removed by CleanUpHold.
			m_AcceptMoveItemMappings = new MappingSet("InventoryRoot_AcceptMoveItem", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Accept,
					AcceptHold
				},
				{
					InputAction.Back,
					CleanUpHold
				}
			});
			// Registered by UpdateAcceptMappings and ToggleInventoryMode on gamepad; Accept picks
			// up the selected slot's item.
			m_InventoryAcceptMapping = new MappingSet("InventoryRoot_InventoryAccept", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Accept,
					AcceptOrHoldItem
				},
				{
					InputAction.ToggleInventoryOrSwapWeapon,
					QuickSlotTransfer
				}
			});
			// Stick directions forward to Root's Alt navigation only on gamepad; the same actions
			// coming from other devices do nothing through this set.
			m_StickMoveMappingHorizontal = new MappingSet("InventoryRoot_StickMoveHorizontal", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Right,
					delegate(InputKeyActionType t)
					{
						if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
						{
							Root.OnAltRight(t);
						}
					}
				},
				{
					InputAction.Left,
					delegate(InputKeyActionType t)
					{
						if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
						{
							Root.OnAltLeft(t);
						}
					}
				}
			});
			m_StickMoveMappingVertical = new MappingSet("InventoryRoot_StickMoveVertical", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Up,
					delegate(InputKeyActionType t)
					{
						if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
						{
							Root.OnAltUp(t);
						}
					}
				},
				{
					InputAction.Down,
					delegate(InputKeyActionType t)
					{
						if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
						{
							Root.OnAltDown(t);
						}
					}
				}
			});
			// Always registered. On keyboard this swaps weapons; on gamepad it also toggles
			// inventory mode when held.
			m_OpenInventoryMapping = new MappingSet("Inventory_Open", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.ToggleInventoryOrSwapWeapon,
					OnToggleInventoryOrSwapWeapons
				}
			});
			// Registered only in gamepad inventory mode. Back and ToggleToolBar leave the mode,
			// Attack is cancelled, and the four directions have empty handlers.
			m_InventoryModeMappings = new MappingSet("InventoryRoot_InventoryMode", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Back,
					delegate
					{
						ToggleInventoryMode();
					}
				},
				{
					InputAction.ToggleToolBar,
					delegate
					{
						ToggleInventoryMode();
					}
				},
				{
					InputAction.Attack,
					delegate
					{
						base.Player.Control.Input_OnAttackCancel();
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
					InputAction.Right,
					delegate
					{
					}
				},
				{
					InputAction.Left,
					delegate
					{
					}
				}
			});
			// Always registered. Use raises Root's AltDown event and Drop raises AltUp; these
			// reach OnAltDownBehaviour and OnAltUpBehaviour below.
			m_InventoryBaseNavigationMapping = new MappingSet("InventoryRoot_InventoryBaseNavigation", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.AltRight,
					Root.OnAltRight
				},
				{
					InputAction.AltLeft,
					Root.OnAltLeft
				},
				{
					InputAction.Use,
					Root.OnAltDown
				},
				{
					InputAction.Drop,
					Root.OnAltUp
				}
			});
			// Always registered; keys 1 to 10 pass their number to OnKeyPressed.
			m_QuickSlotMappings = new MappingSet("PlayerInventoryUIController_QuickSlotUsing", new Dictionary<InputAction, Action<InputKeyActionType>>
			{
				{
					InputAction.Slot1,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 1);
					}
				},
				{
					InputAction.Slot2,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 2);
					}
				},
				{
					InputAction.Slot3,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 3);
					}
				},
				{
					InputAction.Slot4,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 4);
					}
				},
				{
					InputAction.Slot5,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 5);
					}
				},
				{
					InputAction.Slot6,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 6);
					}
				},
				{
					InputAction.Slot7,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 7);
					}
				},
				{
					InputAction.Slot8,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 8);
					}
				},
				{
					InputAction.Slot9,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 9);
					}
				},
				{
					InputAction.Slot10,
					delegate(InputKeyActionType type)
					{
						OnKeyPressed(type, 10);
					}
				}
			});
			// Use and drop behaviour runs on the Alt events that the base navigation mapping
			// raises.
			Root.AltUpEvent += OnAltUpBehaviour;
			Root.AltDownEvent += OnAltDownBehaviour;
			base.MappingController.RegisterMapping(m_OpenInventoryMapping);
			base.MappingController.RegisterMapping(m_InventoryBaseNavigationMapping);
			base.MappingController.RegisterMapping(m_QuickSlotMappings);
			// Every Alt navigation step counts as gamepad activity for the inactivity timer.
			Root.AltUpEvent += UpdateActivityOnMove;
			Root.AltDownEvent += UpdateActivityOnMove;
			Root.AltRightEvent += UpdateActivityOnMove;
			Root.AltLeftEvent += UpdateActivityOnMove;
			base.MappingController.CurrentInputDeviceChanged += UpdateOnDeviceChanged;
		}

		protected override void OnUninit()
		{
			m_PlayerInventoryHint.InventoryHintContentActivated -= OnInventoryHintOpens;
			base.MappingController.UnregisterMapping(m_OpenInventoryMapping);
			base.MappingController.UnregisterMapping(m_InventoryBaseNavigationMapping);
			base.MappingController.UnregisterMapping(m_QuickSlotMappings);
			Root.AltUpEvent -= OnAltUpBehaviour;
			Root.AltDownEvent -= OnAltDownBehaviour;
			Root.AltUpEvent -= UpdateActivityOnMove;
			Root.AltDownEvent -= UpdateActivityOnMove;
			Root.AltRightEvent -= UpdateActivityOnMove;
			Root.AltLeftEvent -= UpdateActivityOnMove;
			base.MappingController.CurrentInputDeviceChanged -= UpdateOnDeviceChanged;
		}

		/// <summary>
		/// Disarms any drop hold and empties the gauge, so an interrupted hold leaves no
		/// half-filled gauge.
		/// </summary>
		public void OnDisable()
		{
			m_DropItemHoldTime = -1f;
			if (base.Player != null && ActiveSlot != null && ActiveSlot.Fillable != null)
			{
				ActiveSlot.Fillable.fillAmount = 0f;
			}
		}

		private void OnAltUpBehaviour(InputKeyActionType type)
		{
			// Drop handling runs only when a single panel is open, the player is in Normal state,
			// no gamepad hold is active and the player inventory is selected.
			if (HasMultipleInventories || base.Player.States.CurrentState != PlayerStateController.StateCode.Normal || m_HoldedSlot != null || !(SelectedInventoryController is PlayerInventoryUIController))
			{
				return;
			}
			// On press, the code checks the current usable: the second usable on keyboard, the
			// main usable on gamepad. If it accepts the active item, the whole active slot goes to
			// it at once and the hold stays disarmed; otherwise a drop hold starts at 0.
			if (type == InputKeyActionType.Down)
			{
				switch (base.MappingController.CurrentInputDevice)
				{
				case InputDeviceType.Keyboard:
				{
					IUsableCmd playerSecondUsableCmd = base.Player.SecondActiveUsable as IUsableCmd;
					if (playerSecondUsableCmd != null && playerSecondUsableCmd.CanBeUsedWithItemBy(base.Player, base.Player.Inventory.Active))
					{
						base.Player.Inventory.TryTransactionWithSelfSimple(delegate
						{
							Item removedItem = base.Player.Inventory.AuthRemoveFullSlot(base.Player.Inventory.ActiveSlot);
							playerSecondUsableCmd.PerformWithItem(base.Player.UID, removedItem);
						});
						m_DropItemHoldTime = -1f;
					}
					else
					{
						m_DropItemHoldTime = 0f;
					}
					break;
				}
				case InputDeviceType.GamePad:
				{
					IUsableCmd playerUsableCmd = base.Player.ActiveUsable as IUsableCmd;
					if (playerUsableCmd != null && playerUsableCmd.CanBeUsedWithItemBy(base.Player, base.Player.Inventory.Active))
					{
						base.Player.Inventory.TryTransactionWithSelfSimple(delegate
						{
							Item item = base.Player.Inventory.AuthRemoveFullSlot(base.Player.Inventory.ActiveSlot);
							playerUsableCmd.PerformWithItem(base.Player.UID, item);
						});
						m_DropItemHoldTime = -1f;
					}
					else
					{
						m_DropItemHoldTime = 0f;
					}
					break;
				}
				}
				return;
			}
			// Example with the defaults 0.05 and 0.7. Releasing after 0.03 s throws the active
			// item. Holding 0.35 s fills the gauge to 0.5, and releasing then only clears the
			// gauge. Reaching 0.7 s drops the full slot and disarms the hold.
			if (m_DropItemHoldTime >= 0f && ActiveSlot.ItemId != null)
			{
				if (type == InputKeyActionType.Hold)
				{
					// Unscaled time, so the gauge fills regardless of Time.timeScale.
					m_DropItemHoldTime += Time.unscaledDeltaTime;
					if (ActiveSlot != null && ActiveSlot.Fillable != null)
					{
						ActiveSlot.Fillable.fillAmount = Mathf.Clamp01(m_DropItemHoldTime / m_DropFullSlotThreshold);
					}
					if (m_DropItemHoldTime >= m_DropFullSlotThreshold && ActiveInventoryController != null)
					{
						base.Player.TryTransactionWithSelfSimple(delegate
						{
							// Pops the whole active slot and drops it through AuthThrow inside a
							// transaction on the player.
							Item itemForDrop = ActiveInventoryController.AuthPopItem(ActiveSlot);
							if (itemForDrop != null)
							{
								base.Player.Control.AuthThrow(delegate
								{
									base.Player.Drop(itemForDrop);
								});
							}
						});
						m_DropItemHoldTime = -1f;
						if (ActiveSlot != null && ActiveSlot.Fillable != null)
						{
							ActiveSlot.Fillable.fillAmount = 0f;
						}
					}
				}
				else if (type == InputKeyActionType.Up)
				{
					if (m_DropItemHoldTime < m_DropSmallStackThreshold)
					{
						base.Player.TryTransactionWithSelfSimple(delegate
						{
							base.Player.Control.AuthThrow(delegate
							{
								base.Player.ThrowCurrentActiveItem();
							});
						});
					}
					if (ActiveSlot != null && ActiveSlot.Fillable != null)
					{
						ActiveSlot.Fillable.fillAmount = 0f;
					}
				}
			}
			else if (ActiveSlot != null && ActiveSlot.Fillable != null)
			{
				ActiveSlot.Fillable.fillAmount = 0f;
			}
		}

		private void OnAltDownBehaviour(InputKeyActionType type)
		{
			// The Use key, mapped to AltDown, uses the active item, except while a gamepad hold is
			// active or several panels are open.
			if (type == InputKeyActionType.Down && !(m_HoldedSlot != null) && !HasMultipleInventories)
			{
				Player.TryTransactionWithSimple(Player.Inventory.UID, delegate
				{
					Player.UseItem();
				});
			}
		}

		private void OnInventoryActivated(IInventoryUI inventory, bool activated)
		{
			// When a panel closes while the selection is inside it or outside any panel, selection
			// moves back to the last player-inventory selectable, or to the first selectable under
			// the player inventory.
			if (!activated && CurrentSelectable != null && (SelectedInventoryController == null || SelectedInventoryController == inventory))
			{
				if (m_LastInventorySelectable != null)
				{
					m_LastInventorySelectable.Select(true);
				}
				else
				{
					Root.SelectFirst((CustomSelectable s) => s.transform.IsChildOf(m_PlayerInventoryUI.transform), true);
				}
			}
			// Opening pushes the panel onto the activation stack and closing removes it, which
			// keeps Peek pointing at the latest open panel.
			if (activated)
			{
				m_ActivatedInventories.Push(inventory);
			}
			else if (m_ActivatedInventories.Contains(inventory))
			{
				m_ActivatedInventories.Remove(inventory);
			}
			// The panel count changed, so the hints, accept mappings and Root's layout are
			// refreshed.
			UpdateItemHint();
			UpdateToggleKeyHint();
			UpdateAcceptMappings(CurrentSelectable);
			Root.Rebuild();
		}

		protected override void WasSelected(CustomSelectable s)
		{
			// Gamepad accept and stick mappings depend on the panel count, so they are recomputed
			// on every selection.
			UpdateAcceptMappings(s);
			if (s.transform.IsChildOf(m_PlayerInventoryUI.transform))
			{
				m_LastInventorySelectable = s;
			}
			if (SelectedInventoryController != null)
			{
				m_PlayerInventoryHint.SetItem(SelectedInventoryController.GetItem(s.GetComponent<InventorySlotUI>()), SelectedInventoryController);
			}
			else
			{
				m_PlayerInventoryHint.SetItem(null, null);
			}
			UpdateInventoryHintPosition();
			// Clearing the timer keeps a drop hold from carrying over to a newly selected slot.
			m_DropItemHoldTime = -1f;
		}

		private void UpdateAcceptMappings(CustomSelectable s)
		{
			// Gamepad with several panels: all stick directions plus Accept. Gamepad with the hint
			// active: horizontal stick plus Accept. Any other case: all three sets removed.
			if (HasMultipleInventories && base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
			{
				base.MappingController.RegisterMapping(m_StickMoveMappingVertical);
				base.MappingController.RegisterMapping(m_StickMoveMappingHorizontal);
				base.MappingController.RegisterMapping(m_InventoryAcceptMapping);
			}
			else if (m_PlayerInventoryHint.IsActive && base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
			{
				base.MappingController.RegisterMapping(m_StickMoveMappingHorizontal);
				base.MappingController.RegisterMapping(m_InventoryAcceptMapping);
			}
			else
			{
				base.MappingController.UnregisterMapping(m_InventoryAcceptMapping);
				base.MappingController.UnregisterMapping(m_StickMoveMappingHorizontal);
				base.MappingController.UnregisterMapping(m_StickMoveMappingVertical);
			}
		}

		protected override void BeforeRebuild()
		{
			base.BeforeRebuild();
			// Handlers are removed before a rebuild and added after it, so selectables that
			// survive the rebuild are not subscribed twice.
			foreach (CustomSelectable selectable in Root)
			{
				selectable.CursorEntered -= OnSelectableCursorEnter;
				selectable.CursorExited -= OnSelectableCursorExit;
			}
		}

		protected override void AfterRebuild()
		{
			base.AfterRebuild();
			foreach (CustomSelectable selectable in Root)
			{
				selectable.CursorEntered += OnSelectableCursorEnter;
				selectable.CursorExited += OnSelectableCursorExit;
			}
		}

		private void AcceptOrHoldItem(InputKeyActionType type)
		{
			// Gamepad presses only; keyboard and mouse use other paths.
			if (type != InputKeyActionType.Down || base.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
			{
				return;
			}
			// Nothing happens for an empty slot or while a slot is already held; a selectable that
			// is not a slot forwards Accept to Root.
			if (CurrentSelectable.GetComponent<InventorySlotUI>() != null)
			{
				if (m_HoldedSlot != null)
				{
					return;
				}
				Item item = SelectedInventoryController.GetItem(SelectedSlot);
				if (item == null)
				{
					return;
				}
				m_HoldedSlot = SelectedSlot;
				m_HoldedInventoryController = SelectedInventoryController;
				// Moves the item image out of its slot so OnMoveWithHold can position it over
				// other slots; CleanUpHold calls ResetItemTransform on it.
				m_HoldedSlot.ItemTransform.SetParent(PlayerUIRoot.transform);
				m_HoldedSlot.ActivateHoldBorder(true);
				m_HoldedSlot.ActivatePlaceButton(true);
				m_HoldedSlot.OnDeselect();
				// Directional moves are hooked here until CleanUpHold unhooks them.
				PlayerUIRoot.InventoryRoot.Root.AltLeftEvent += OnMoveWithHold;
				PlayerUIRoot.InventoryRoot.Root.AltRightEvent += OnMoveWithHold;
				PlayerUIRoot.InventoryRoot.Root.AltUpEvent += OnMoveWithHold;
				PlayerUIRoot.InventoryRoot.Root.AltDownEvent += OnMoveWithHold;
				base.MappingController.RegisterMapping(m_AcceptMoveItemMappings);
				MoveItemStateActivated(item);
			}
			else
			{
				Root.OnAccept(type);
			}
		}

		private void AcceptHold(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
			{
				return;
			}
			IInventoryUI holdedInventoryController = m_HoldedInventoryController;
			IInventoryUI sCtrl = SelectedInventoryController;
			// Nothing happens if the target panel refuses the held item.
			if (!sCtrl.CanPut(SelectedSlot, holdedInventoryController.GetItem(m_HoldedSlot)))
			{
				return;
			}
			Locator.ObjectCreator.Client.TryTransactionSimple(new KeyValueStorage.UID[2]
			{
				holdedInventoryController.UID,
				sCtrl.UID
			}, delegate
			{
				holdedInventoryController.ActivateInteractable(false);
				sCtrl.ActivateInteractable(false);
				// Both items are popped and TryStackItems tops up the held item from the target
				// stack. Example with a max of 20: held 15 and target 8 gives space 5, so 5 move
				// into the held item, which goes to the target slot, and the remaining 3 return to
				// the held slot.
				Item item = holdedInventoryController.AuthPopItem(m_HoldedSlot);
				Item first = sCtrl.AuthPopItem(SelectedSlot);
				TryStackItems(ref item, ref first);
				bool putToSelected = true;
				bool putToHolded = true;
				if (item != null)
				{
					putToSelected = sCtrl.AuthPutItem(SelectedSlot, item);
				}
				if (first != null)
				{
					putToHolded = holdedInventoryController.AuthPutItem(m_HoldedSlot, first);
				}
				// If either put fails, both slots are popped again and each item is put back into
				// the slot it was popped from.
				if (!putToSelected || !putToHolded)
				{
					sCtrl.AuthPopItem(SelectedSlot);
					holdedInventoryController.AuthPopItem(m_HoldedSlot);
					sCtrl.AuthPutItem(SelectedSlot, first);
					holdedInventoryController.AuthPutItem(m_HoldedSlot, item);
				}
				holdedInventoryController.ActivateInteractable(true);
				sCtrl.ActivateInteractable(true);
				// The hold state ends whether or not the swap stuck; the failure callback below
				// does the same.
				CleanUpHold(type);
				MoveItemSuccessEnded(SelectedInventoryController, SelectedSlot);
				if (sCtrl is PlayerInventoryUIController && item != null)
				{
					Locator.QuestSystem.NotifyEvent(new QuestEvent.PickUp(item.id));
				}
			}, delegate
			{
				CleanUpHold(type);
				holdedInventoryController.ActivateInteractable(true);
				sCtrl.ActivateInteractable(true);
			});
		}

		private void CleanUpHold(InputKeyActionType type)
		{
			// Acts only on Down. Callers must have m_HoldedSlot set, since it is dereferenced
			// first.
			if (type != InputKeyActionType.Down)
			{
				return;
			}
			m_HoldedSlot.ResetItemTransform();
			m_HoldedSlot.ActivateHoldBorder(false);
			m_HoldedSlot.OnDeselect();
			m_HoldedSlot = null;
			// Clears the place and swap buttons on every slot of the held panel and of the
			// currently selected panel.
			foreach (InventorySlotUI slot in m_HoldedInventoryController)
			{
				slot.ActivatePlaceButton(false);
				slot.ActivateSwapButton(false);
			}
			foreach (InventorySlotUI slot in SelectedInventoryController)
			{
				slot.ActivatePlaceButton(false);
				slot.ActivateSwapButton(false);
			}
			PlayerUIRoot.InventoryRoot.Root.AltLeftEvent -= OnMoveWithHold;
			PlayerUIRoot.InventoryRoot.Root.AltRightEvent -= OnMoveWithHold;
			PlayerUIRoot.InventoryRoot.Root.AltUpEvent -= OnMoveWithHold;
			PlayerUIRoot.InventoryRoot.Root.AltDownEvent -= OnMoveWithHold;
			base.MappingController.UnregisterMapping(m_AcceptMoveItemMappings);
			MoveItemStateDeactivated();
		}

		private void OnMoveWithHold(InputKeyActionType type)
		{
			// Runs on Hold events of the Alt directions while an item is held.
			if (type != InputKeyActionType.Hold || SelectedSlot == null || m_HoldedSlot == null)
			{
				return;
			}
			InventorySlotUI selectedSlot = SelectedSlot;
			// The held item image follows the selected slot.
			m_HoldedSlot.ItemTransform.position = selectedSlot.transform.position;
			m_HoldedSlot.OnSelect();
			Item selectedItem = SelectedInventoryController.GetItem(selectedSlot);
			Item holdedItem = m_HoldedInventoryController.GetItem(m_HoldedSlot);
			// Swap is shown when the target is a different, occupied slot whose item cannot stack
			// with the held one; otherwise place is shown, including over the held slot itself.
			if (!selectedSlot.Equals(m_HoldedSlot) && selectedItem != null && !CanStack(selectedItem, holdedItem))
			{
				m_HoldedSlot.ActivateSwapButton(true);
				m_HoldedSlot.ActivatePlaceButton(false);
			}
			else
			{
				m_HoldedSlot.ActivatePlaceButton(true);
				m_HoldedSlot.ActivateSwapButton(false);
			}
		}

		private void OnSlotDragBegan(IInventoryUI inventory, InventorySlotUI slot, PointerEventData eventData)
		{
			DraggedItem = inventory.GetItem(slot);
			if (DraggedItem != null)
			{
				// Passing true keeps the image's world position while moving it under this root.
				slot.ItemTransform.SetParent(base.transform, true);
				// Example: pointer at (500,300) and item at (480,310) give an offset of (20,-10).
				m_DragOffset = eventData.position - new Vector2(slot.ItemTransform.position.x, slot.ItemTransform.position.y);
				MoveItemStateActivated(DraggedItem);
				// Attacks stay blocked for the length of the drag; AfterDragEnded lifts the block.
				base.Player.Control.AuthSetCanAttack(AttackBlocker.InventoryOperations, false);
			}
		}

		private void OnSlotDragged(InventorySlotUI slot, PointerEventData eventData)
		{
			// With the offset (20,-10), a pointer at (600,300) places the item at (580,310).
			slot.ItemTransform.position = eventData.position - m_DragOffset;
		}

		private void AfterDragEnded(InventorySlotUI slot)
		{
			DraggedItem = null;
			// The item image is reset on the next frame through the cached JobMaker, not
			// immediately.
			JobberYobber.StartCoroutine(DelayedSlotTransformReset(slot));
			MoveItemStateDeactivated();
			base.Player.Control.AuthSetCanAttack(AttackBlocker.InventoryOperations, true);
		}

		private IEnumerator DelayedSlotTransformReset(InventorySlotUI slot)
		{
			yield return null;
			slot.ResetItemTransform();
		}

		private void OnSlotDragEnded(IInventoryUI inventoryController, InventorySlotUI slot, PointerEventData eventData)
		{
			// Nothing left in the source slot, so only the drag cleanup runs.
			if (inventoryController.GetItem(slot) == null)
			{
				AfterDragEnded(slot);
				return;
			}
			InventorySlotUI inventorySlotUI = null;
			// An interactable slot under the pointer gets a stack or swap. With nothing under the
			// pointer, the item goes to the current usable when that usable has a GameObject, is
			// not an ItemUsable and, if it is an INewTerminal, accepts the item. Otherwise it is
			// dropped into the world when the player is in Normal state.
			if (eventData.pointerEnter != null)
			{
				inventorySlotUI = eventData.pointerEnter.GetComponent<InventorySlotUI>();
				if (inventorySlotUI != null && inventorySlotUI.Interactable)
				{
					StackOrSwapSlots(inventoryController, slot, inventorySlotUI);
				}
			}
			else if (base.Player.ActiveUsable != null && base.Player.ActiveUsable.GameObject != null && !(base.Player.ActiveUsable is ItemUsable) && (!(base.Player.ActiveUsable is INewTerminal) || base.Player.ActiveUsable.CanBeUsedWithItemBy(base.Player, inventoryController.GetItem(slot))))
			{
				DragItemOnUsable(inventoryController, slot);
			}
			else if (eventData.pointerEnter == null && base.Player.States.CurrentState == PlayerStateController.StateCode.Normal)
			{
				inventoryController.ActivateInteractable(false);
				Locator.Client.TryTransactionSimple(new KeyValueStorage.UID[1] { inventoryController.UID }, delegate
				{
					Item obj = inventoryController.AuthPopItem(slot);
					base.Player.Drop(obj);
					inventoryController.ActivateInteractable(true);
				}, delegate
				{
					inventoryController.ActivateInteractable(true);
				});
			}
			AfterDragEnded(slot);
			// Selects the slot under the pointer, even one that was not interactable.
			if (inventorySlotUI != null)
			{
				Root.Select(inventorySlotUI, false);
			}
		}

		private void StackOrSwapSlots(IInventoryUI originInventoryController, InventorySlotUI slot, InventorySlotUI destSlot)
		{
			IInventoryUI componentInParent = destSlot.GetComponentInParent<IInventoryUI>();
			// The destination panel is found from the target slot's parents; nothing happens if it
			// refuses the item.
			if (componentInParent.CanPut(destSlot, originInventoryController.GetItem(slot)))
			{
				componentInParent.ActivateInteractable(false);
				originInventoryController.ActivateInteractable(false);
				Locator.Client.TryTransactionSimple(new KeyValueStorage.UID[2]
				{
					originInventoryController.UID,
					componentInParent.UID
				}, delegate
				{
					FrequentInventoryOperationStarted(true);
					Item item = originInventoryController.AuthPopItem(slot);
					Item first = componentInParent.AuthPopItem(destSlot);
					// The dragged item absorbs from the target stack as in AcceptHold. The merged
					// item goes to the destination and any remainder returns to the origin slot.
					TryStackItems(ref item, ref first);
					bool putToDest = true;
					bool putToOrigin = true;
					if (item != null)
					{
						putToDest = componentInParent.AuthPutItem(destSlot, item);
					}
					if (first != null)
					{
						putToOrigin = originInventoryController.AuthPutItem(slot, first);
					}
					// If either put fails, both slots are popped again and each item returns to
					// the slot it was popped from.
					if (!putToDest || !putToOrigin)
					{
						originInventoryController.AuthPopItem(slot);
						componentInParent.AuthPopItem(destSlot);
						originInventoryController.AuthPutItem(slot, item);
						componentInParent.AuthPutItem(destSlot, first);
					}
					FrequentInventoryOperationStarted(false);
					componentInParent.ActivateInteractable(true);
					originInventoryController.ActivateInteractable(true);
					MoveItemSuccessEnded(componentInParent, destSlot);
					// Moving an item into the player inventory reports a pickup to the quest
					// system.
					if (componentInParent is PlayerInventoryUIController && item != null)
					{
						Locator.QuestSystem.NotifyEvent(new QuestEvent.PickUp(item.id));
					}
				}, delegate
				{
					componentInParent.ActivateInteractable(true);
					originInventoryController.ActivateInteractable(true);
				});
			}
		}

		private void DragItemOnUsable(IInventoryUI originInventoryController, InventorySlotUI slot)
		{
			// Only usables with an IUsableCmd component take dragged items.
			IUsableCmd component = base.Player.ActiveUsable.GameObject.GetComponent<IUsableCmd>();
			if (component == null)
			{
				return;
			}
			// A BurnerUsableCmd that cannot be used yet is used first, before the item check
			// below.
			if (!component.CanBeUsedBy(base.Player) && component is BurnerUsableCmd)
			{
				component.Use(base.Player);
			}
			// Pops the whole slot and hands it to the usable inside a transaction on the origin
			// panel.
			if (component.CanBeUsedWithItemBy(base.Player, originInventoryController.GetItem(slot)))
			{
				originInventoryController.ActivateInteractable(false);
				Locator.Client.TryTransactionSimple(new KeyValueStorage.UID[1] { originInventoryController.UID }, delegate
				{
					Item fromItem = originInventoryController.AuthPopItem(slot);
					component.PerformWithItem(base.Player.UID, fromItem);
					originInventoryController.ActivateInteractable(true);
				}, delegate
				{
					originInventoryController.ActivateInteractable(true);
				});
			}
		}

		private bool CanStack(Item toItem, Item fromItem)
		{
			// Stacking needs both items, equal ids and room in the target, that is Count below
			// GetMaxAmount. Then Consumable, Ingridient, Arrow and Resource items stack, Weapon
			// only with the id HandStone, and every other type never.
			if (toItem == null || fromItem == null || toItem.id != fromItem.id)
			{
				return false;
			}
			if (toItem.Count >= toItem.GetMaxAmount(base.Player))
			{
				return false;
			}
			switch (toItem.type)
			{
			case ItemType.Consumable:
			case ItemType.Ingridient:
			case ItemType.Arrow:
			case ItemType.Resource:
				return true;
			case ItemType.Weapon:
				if (toItem.id != "HandStone")
				{
					return false;
				}
				return true;
			default:
				return false;
			}
		}

		private void TryStackItems(ref Item toItem, ref Item fromItem)
		{
			if (CanStack(toItem, fromItem))
			{
				// Example with a max of 20: toItem 18 and fromItem 5 give space 2 and amount 2, so
				// a copy with Count 2 is merged into toItem and fromItem drops to 3. With fromItem
				// 2 it drops to 0 and the ref becomes null, so callers skip putting it back.
				int space = toItem.GetMaxAmount(base.Player) - (int)toItem.Count;
				int amount = (((int)fromItem.Count > space) ? space : ((int)fromItem.Count));
				// A copy carries the moved amount, so fromItem keeps its own Count for the
				// subtraction below.
				Item item = fromItem.CopyItem();
				item.Count = amount;
				toItem = Item.StackItems(toItem, item);
				Item obj = fromItem;
				obj.Count -= amount;
				if ((int)fromItem.Count <= 0)
				{
					fromItem = null;
				}
			}
		}

		public void AddInventory(IInventoryUI inventory)
		{
			if (!m_Inventories.Contains(inventory))
			{
				m_Inventories.Add(inventory);
				// Passing true keeps the panel's world position when it is parented under this
				// root.
				inventory.Transform.SetParent(base.transform, true);
				inventory.DragBegan += OnSlotDragBegan;
				inventory.Dragged += OnSlotDragged;
				inventory.DragEnded += OnSlotDragEnded;
				inventory.Activated += OnInventoryActivated;
				inventory.ShiftSubmited += OnSlotShiftSubmited;
				inventory.CtrlSubmited += OnSlotCtrlSubmited;
				UpdateItemHint();
			}
		}

		public void RemoveInventory(IInventoryUI inventory)
		{
			if (m_Inventories.Contains(inventory))
			{
				m_Inventories.Remove(inventory);
				// Unsubscribes the same six events; the panel stays parented under this root.
				inventory.DragBegan -= OnSlotDragBegan;
				inventory.Dragged -= OnSlotDragged;
				inventory.DragEnded -= OnSlotDragEnded;
				inventory.Activated -= OnInventoryActivated;
				inventory.ShiftSubmited -= OnSlotShiftSubmited;
				inventory.CtrlSubmited -= OnSlotCtrlSubmited;
				UpdateItemHint();
			}
		}

		public void OnToggleInventoryOrSwapWeapons(InputKeyActionType type)
		{
			// Keyboard: each press swaps weapons. Gamepad: hold measurement below.
			if (base.MappingController.CurrentInputDevice == InputDeviceType.Keyboard)
			{
				if (type == InputKeyActionType.Down)
				{
					base.Player.SwapWeapons();
				}
				return;
			}
			if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
			{
				if (type == InputKeyActionType.Down)
				{
					// A press while in inventory mode leaves it at once; otherwise a hold
					// measurement starts.
					if (m_PlayerInventoryHint.IsActive)
					{
						ToggleInventoryMode();
					}
					else
					{
						m_ToggleInventoryModeHoldTime = 0f;
					}
				}
				// Example with a threshold of 0.7. Releasing at 0.2 s swaps weapons. Holding 0.35
				// s shows the rim half full. At 0.7 s inventory mode turns on and the timer
				// returns to -1, so the later release is ignored.
				if (!(m_ToggleInventoryModeHoldTime < 0f))
				{
					if (type == InputKeyActionType.Hold)
					{
						// Uses scaled Time.deltaTime, unlike the drop gauge.
						m_ToggleInventoryModeHoldTime += Time.deltaTime;
						m_TriangleRim.fillAmount = Mathf.Clamp01(m_ToggleInventoryModeHoldTime / m_InventoryModeThreshold);
						if (m_ToggleInventoryModeHoldTime >= m_InventoryModeThreshold)
						{
							ToggleInventoryMode();
							m_ToggleInventoryModeHoldTime = -1f;
						}
					}
					else if (type == InputKeyActionType.Up && m_ToggleInventoryModeHoldTime < m_InventoryModeThreshold)
					{
						base.Player.SwapWeapons();
						m_TriangleRim.fillAmount = 0f;
						m_ToggleInventoryModeHoldTime = -1f;
					}
				}
			}
		}

		public void ToggleInventoryMode()
		{
			// With several panels open, inventory mode is not used and only the rim is cleared.
			if (HasMultipleInventories)
			{
				m_TriangleRim.fillAmount = 0f;
				return;
			}
			m_TimeFromLastInteractionGPad = 0f;
			if (m_PlayerInventoryHint.IsActive)
			{
				// Leaving the mode cancels any gamepad hold first.
				if (m_HoldedSlot != null)
				{
					CleanUpHold(InputKeyActionType.Down);
				}
				m_PlayerInventoryHint.IsActive = false;
				m_PlayerInventoryHint.ActivateInventoryMode(false);
				base.Player.Control.AuthSetInventoryMode(false);
				base.MappingController.UnregisterMapping(m_InventoryModeMappings);
				if (!HasMultipleInventories)
				{
					base.MappingController.UnregisterMapping(m_InventoryAcceptMapping);
					base.MappingController.UnregisterMapping(m_StickMoveMappingHorizontal);
				}
				m_TriangleRim.fillAmount = 0f;
			}
			else
			{
				// Inventory mode can only be entered on gamepad.
				if (base.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
				{
					return;
				}
				m_PlayerInventoryHint.IsActive = true;
				m_PlayerInventoryHint.ActivateInventoryMode(true);
				base.Player.Control.AuthSetInventoryMode(true);
				base.MappingController.RegisterMapping(m_InventoryModeMappings);
				base.MappingController.RegisterMapping(m_InventoryAcceptMapping);
				base.MappingController.RegisterMapping(m_StickMoveMappingHorizontal);
				if (SelectedInventoryController != null && CurrentSelectable != null)
				{
					m_PlayerInventoryHint.SetItem(SelectedInventoryController.GetItem(CurrentSelectable.GetComponent<InventorySlotUI>()), SelectedInventoryController);
				}
				else
				{
					m_PlayerInventoryHint.SetItem(null, null);
				}
				// A full rim marks inventory mode as on; UpdateOnDeviceChanged restores the same
				// value.
				m_TriangleRim.fillAmount = 1f;
			}
		}

		private void UpdateItemHint()
		{
			// The hint is forced on only on gamepad with several panels; the up/down hints show
			// only with a single panel.
			m_PlayerInventoryHint.IsActive = HasMultipleInventories && base.MappingController.CurrentInputDevice == InputDeviceType.GamePad;
			m_PlayerInventoryHint.ActivateDownUpHints(!HasMultipleInventories);
			// As the last sibling, the hint draws above the other children.
			m_PlayerInventoryHint.transform.SetAsLastSibling();
			UpdateInventoryHintPosition();
		}

		private void UpdateToggleKeyHint()
		{
			if (HasMultipleInventories)
			{
				// The inventory-mode key hints are shown only with a single panel, the only case
				// where ToggleInventoryMode enters the mode.
				m_InventoryModeHintsRoot.SetActive(false);
			}
			else
			{
				m_InventoryModeHintsRoot.SetActive(true);
			}
		}

		private void UpdateActivityOnMove(InputKeyActionType type)
		{
			m_TimeFromLastInteractionGPad = 0f;
		}

		private void UpdateOnDeviceChanged()
		{
			if (base.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
			{
				m_TimeFromLastInteractionGPad = 0f;
				// The rim shows full only when inventory mode is on and a single panel is open,
				// matching ToggleInventoryMode.
				m_TriangleRim.fillAmount = (m_PlayerInventoryHint.IsActive && !HasMultipleInventories) ? 1f : 0f;
			}
		}

		private void OnSelectableCursorEnter(CustomSelectable selectable)
		{
			// Mouse hover shows the hint for the hovered slot, or an empty hint outside any panel;
			// leaving the slot hides it.
			m_PlayerInventoryHint.IsActive = true;
			IInventoryUI componentInParent = selectable.GetComponentInParent<IInventoryUI>();
			if (componentInParent != null)
			{
				m_PlayerInventoryHint.SetItem(componentInParent.GetItem(selectable.GetComponent<InventorySlotUI>()), componentInParent);
			}
			else
			{
				m_PlayerInventoryHint.SetItem(null, null);
			}
			UpdateInventoryHintPosition();
		}

		private void OnSelectableCursorExit(CustomSelectable selectable)
		{
			m_PlayerInventoryHint.IsActive = false;
		}

		private void UpdateInventoryHintPosition()
		{
			// A window with Pizdec false sets the world position from the window's
			// ItemInfoPosition. With Pizdec true, the anchored position comes from
			// ItemInfoPosition, or from the default when that is zero. Without a window, the
			// default is used.
			if (PlayerUIRoot.WindowsRoot.CurrentWindow != null)
			{
				if (!PlayerUIRoot.WindowsRoot.CurrentWindow.Pizdec)
				{
					m_PlayerInventoryHint.MainContentTransform.position = PlayerUIRoot.WindowsRoot.CurrentWindow.ItemInfoPosition;
				}
				else
				{
					m_PlayerInventoryHint.MainContentTransform.anchoredPosition = ((!(PlayerUIRoot.WindowsRoot.CurrentWindow.ItemInfoPosition != Vector2.zero)) ? m_DefaultInventoryHintPosition : PlayerUIRoot.WindowsRoot.CurrentWindow.ItemInfoPosition);
				}
			}
			else
			{
				m_PlayerInventoryHint.MainContentTransform.anchoredPosition = m_DefaultInventoryHintPosition;
			}
		}

		private void OnInventoryHintOpens(bool opens)
		{
			if (m_PlayerInventoryUI != null)
			{
				// Forwards the hint's open state to the player inventory panel.
				m_PlayerInventoryUI.OnInventoryHintOpens(opens);
			}
		}

		private void OnKeyPressed(InputKeyActionType type, int keyNum)
		{
			if (type != InputKeyActionType.Down || m_PlayerInventoryUI == null)
			{
				return;
			}
			// Key 1 maps to slot index 0, so key 10 maps to index 9.
			CustomSelectable slotSelectableByIndex = m_PlayerInventoryUI.GetSlotSelectableByIndex(keyNum - 1);
			if (slotSelectableByIndex == null)
			{
				return;
			}
			// Example with a threshold of 0.5. Key 3 at 10.0 s selects that slot and records the
			// time. Key 3 again at 10.3 s finds it selected and within 0.5 s, so quick slot index
			// 2 is activated. A press at 10.7 s instead only records the time again.
			if (CurrentSelectable == slotSelectableByIndex)
			{
				if (DoubleClickKeyToQuickUse)
				{
					if (keyNum == m_LastPressedKey && Time.unscaledTime - m_LastButtonPressTime < m_DoublePressThreshold)
					{
						Player.Input_OnQuickSlotActivated(keyNum - 1);
						m_LastPressedKey = -1;
					}
					else
					{
						m_LastPressedKey = keyNum;
						m_LastButtonPressTime = Time.unscaledTime;
					}
				}
				else
				{
					// Without double-click mode, pressing the key of the selected slot uses the
					// active slot at once.
					Player.Use(base.Player.gameObject, base.Player.Inventory.ActiveSlot);
				}
				return;
			}
			Root.Select(slotSelectableByIndex, false);
			m_LastPressedKey = keyNum;
			m_LastButtonPressTime = Time.unscaledTime;
		}

		private void QuickSlotTransfer(InputKeyActionType type)
		{
			Root.OnQuickSlotTransferAction(type);
		}

		private void OnSlotShiftSubmited(IInventoryUI originInventory, InventorySlotUI slot)
		{
			// Shift moves as much of the stack as the destination takes.
			PerformQuickTransfer(originInventory, slot, QuickSlotAction.ShiftClick);
		}

		private void OnSlotCtrlSubmited(IInventoryUI originInventory, InventorySlotUI slot)
		{
			// Ctrl moves a single unit.
			PerformQuickTransfer(originInventory, slot, QuickSlotAction.CtrlClick);
		}

		private void PerformQuickTransfer(IInventoryUI originInventory, InventorySlotUI slot, QuickSlotAction action)
		{
			Item transferableItem = originInventory.GetItem(slot);
			if (transferableItem == null)
			{
				return;
			}
			IInventoryUI destinationInventory;
			if (originInventory is PlayerInventoryUIController)
			{
				// From the player inventory, the target is the latest activated panel, skipped
				// when that is the player inventory itself or not accessible. From any other
				// panel, the target is the player inventory.
				if (m_ActivatedInventories.Count <= 0)
				{
					return;
				}
				destinationInventory = m_ActivatedInventories.Peek();
				if (destinationInventory is PlayerInventoryUIController || !destinationInventory.IsInventoryAccessible)
				{
					return;
				}
			}
			else
			{
				destinationInventory = m_PlayerInventoryUI;
			}
			if (destinationInventory == null)
			{
				return;
			}
			destinationInventory.ActivateInteractable(false);
			originInventory.ActivateInteractable(false);
			Locator.Client.TryTransactionSimple(new KeyValueStorage.UID[2]
			{
				originInventory.UID,
				destinationInventory.UID
			}, delegate
			{
				// The item is popped again inside the transaction, replacing the value read before
				// it.
				transferableItem = originInventory.AuthPopItem(slot);
				switch (action)
				{
				case QuickSlotAction.ShiftClick:
					// The returned value becomes the count the origin keeps. For example, 12
					// arrows with 4 returned leave 4 to put back.
					transferableItem.Count = destinationInventory.AuthPutItem(transferableItem);
					break;
				case QuickSlotAction.CtrlClick:
				{
					// A one-unit copy is offered; a result of 0 or less takes one from the stack,
					// so 5 becomes 4.
					Item item = transferableItem.CopyItem();
					item.Count = 1;
					if (destinationInventory.AuthPutItem(item) <= 0)
					{
						transferableItem.Count--;
					}
					break;
				}
				}
				// An emptied stack is not put back, so the origin slot stays empty.
				if ((int)transferableItem.Count > 0)
				{
					originInventory.AuthPutItem(slot, transferableItem);
				}
				destinationInventory.ActivateInteractable(true);
				originInventory.ActivateInteractable(true);
				if (destinationInventory is PlayerInventoryUIController)
				{
					Locator.QuestSystem.NotifyEvent(new QuestEvent.PickUp(transferableItem.id));
				}
			}, delegate
			{
				destinationInventory.ActivateInteractable(true);
				originInventory.ActivateInteractable(true);
			});
		}
	}
}
