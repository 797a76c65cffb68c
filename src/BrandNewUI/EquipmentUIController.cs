/*
 * Shows the player's equipped items, combat stats, character and nickname in a window, and lets
 * items move into and out of equipment through the shared inventory UI. OnInit reads the player's
 * Equipment, fills the ten slots, and subscribes to equipment, stat, toolbar, input-device, window
 * and slot events; OnUninit removes those subscriptions. Item moves go through the Auth methods,
 * which act only when the Equipment has authority, and each slot is matched to the equipment by
 * its ItemType and SlotType. Slot drag events are passed on with this controller attached, and
 * dragging the window with the left mouse button spins the player preview around its Y axis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Uuid = KeyValueStorage.UID;

namespace BrandNewUI
{
	public class EquipmentUIController : PlayerUIBehaviour, IInventoryUI, IEnumerable<InventorySlotUI>, IBeginDragHandler, IDragHandler
	{
		/// <summary>
		/// Activated, ShiftSubmited and CtrlSubmited start with an empty handler, so they can be
		/// raised with no subscribers; the three drag events start with no handler.
		/// </summary>
		public event Action<IInventoryUI, bool> Activated = (a, b) => { };
		public event Action<IInventoryUI, InventorySlotUI> ShiftSubmited = (a, b) => { };
		public event Action<IInventoryUI, InventorySlotUI> CtrlSubmited = (a, b) => { };
		public event Action<IInventoryUI, InventorySlotUI, PointerEventData> DragBegan;
		public event Action<InventorySlotUI, PointerEventData> Dragged;
		public event Action<IInventoryUI, InventorySlotUI, PointerEventData> DragEnded;
		
		public Transform Transform { get { return transform; } }
		/// <summary>
		/// Reads m_Equipment, so it has a value only after OnInit has run.
		/// </summary>
		public Uuid UID { get { return m_Equipment.UID; } }
		public bool IsInventoryAccessible { get { return true; } }
		/// <summary>
		/// Looks up the IWindow component on first use and caches it for later calls.
		/// </summary>
		public IWindow Window { get { return m_Window ?? (m_Window = GetComponent<IWindow>()); } }
		
		private IWindow m_Window;		
		private Equipment m_Equipment;

		[SerializeField] private GameObject m_MainWindowObject;
		[SerializeField] private KeyHint[] m_Hints;
				
		private MappingSet m_CloseMapings;
		private PlayerOverviewController m_PlayerOverview;

		private Vector3 m_StartMousePosition;
		/// <summary>
		/// Only y is rewritten during a drag; x and z keep the values copied in OnInit.
		/// </summary>
		private Vector3 m_RotateVector;
		/// <summary>
		/// Keeps the last drag offset so that the next drag continues from the current angle
		/// instead of snapping back.
		/// </summary>
		private float RotateY;
		/// <summary>
		/// Pixels of mouse travel per degree of rotation: a 75-pixel drag turns the preview 20
		/// degrees.
		/// </summary>
		private const float m_RotateSpeed = 3.75f;

		#region Stats Fields
		[SerializeField][Header("Stats Fields")] private Text m_AttackStatText;
		[SerializeField] private Text m_ColdStatText;
		[SerializeField] private Text m_DeffenceStatText;
		[SerializeField] private Text m_SpeedStatText;
		#endregion Stats Fields
		#region Armor Fields
		[SerializeField][Header("Armor")] private EquipmentSlotUI m_HelmSlot;
        [SerializeField] private EquipmentSlotUI m_ArmorSlot;
        [SerializeField] private EquipmentSlotUI m_BootsSlot;
		#endregion Armor Fields
		#region Weapons Fields
		[SerializeField][Header("Weapons")] private EquipmentSlotUI m_FirstWeaponSlotMain;
		[SerializeField] private EquipmentSlotUI m_SecondWeaponSlotMain;
		[SerializeField] private EquipmentSlotUI m_ArrowSlot;
		[SerializeField] private EquipmentSlotUI m_BottomFirstWeaponSlot;
		[SerializeField] private EquipmentSlotUI m_BottomSecondWeaponSlot;
		#endregion Weapons Fields
		#region Tools Fields
		[SerializeField][Header("Tools")] private EquipmentSlotUI m_FirstToolSlot;
		[SerializeField] private EquipmentSlotUI m_SecondToolSlot;
		#endregion Tools Fields
		#region Other Fields
		[SerializeField] [Header("Other")] private GameObject m_BottomWeaponsRoot;
		[SerializeField] private Text m_SwapWeaponsHint;
		private BuildingToolUIMenu m_BuildingToolbarMenu;
		#endregion Other Fields
		#region Characters
		[SerializeField][Header("Characters")] private PlayerColorStorage m_ColorStorage;
		[SerializeField] private Text m_PlayerCharacter;
		[SerializeField] private Text m_PlayerNickname;
		#endregion Characters

		protected override void OnInit()
		{
			m_Equipment = Player.equipment;
			m_BuildingToolbarMenu = PlayerUIRoot.Toolbar.GetComponentInChildren<BuildingToolUIMenu>(true);
			m_Equipment.ItemEquipped += UpdateEquippedItem;
			m_Equipment.ItemUnequipped += UpdateEquippedItem;
			m_Equipment.ItemCountUpdated += UpdateEquippedItem;
			m_Equipment.EquippedWeaponTypeChanged += OnEquippedWeaponTypeChanged;
			m_Equipment.EquippedWeaponCountChanged += OnEquippedWeaponCountChanged;
			// Events fire only on changes, so the current weapon highlight and slot contents are
			// applied once here.
			OnEquippedWeaponTypeChanged(m_Equipment.EquippedWeaponType);
			UpdateAllEquippedItems();
			
			PlayerUIRoot.InventoryRoot.MoveItemStateActivated += OnMoveItemStateActivated;
			PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated += OnMoveItemStateDeactivated;
			PlayerUIRoot.Toolbar.ActiveChanged += OnToolbarActiveСhanged;

			Window.Opened += OnWindowOpened;
			Window.Closed += OnWindowClosed;
			m_PlayerOverview = Player.GetComponent<PlayerOverviewController>();
			// Copies the x, y and z components of the preview's rotation quaternion into the
			// vector that OnDrag later passes to Quaternion.Euler.
			m_RotateVector.x = m_PlayerOverview.PlayerOverviewTransform.localRotation.x;
			m_RotateVector.y = m_PlayerOverview.PlayerOverviewTransform.localRotation.y;
			m_RotateVector.z = m_PlayerOverview.PlayerOverviewTransform.localRotation.z;
			MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
			// Called once so the swap-weapons hint matches the device in use at start.
			OnCurrentInputDeviceChanged();

			m_BuildingToolbarMenu.Activated += OnBuildingToolbarMenuActivated;
			m_BuildingToolbarMenu.Deactivated += OnBuildingToolbarMenuDeactivated;
			m_BottomFirstWeaponSlot.Selectable.Submited += OnFirstWeaponSlotSubmited;
			m_BottomSecondWeaponSlot.Selectable.Submited += OnSecondWeaponSlotSubmited;
			m_FirstWeaponSlotMain.Selectable.Submited += OnFirstWeaponSlotSubmited;
			m_SecondWeaponSlotMain.Selectable.Submited += OnSecondWeaponSlotSubmited;

			// Pressing the Equipment key down closes the window; this set is registered only while
			// the window is open.
			m_CloseMapings = new MappingSet("EquipmentWindow_Close", new Dictionary<InputAction, Action<InputKeyActionType>>()
			{
				{ InputAction.Equipment,	(t) => { if (t == InputKeyActionType.Down) Window.Close(); 	} },
			});

			// Slot drag events are passed on through this controller's own drag events.
			foreach (InventorySlotUI slot in this)
			{
                slot.DragBegan += OnSlotDragBegan;
                slot.Dragged += OnSlotDragged;
                slot.DragEnded += OnSlotDragEnded;
            }

			foreach (KeyHint hint in m_Hints)
			{
				hint.Init(MappingController);
			}

			// Registers this controller with InventoryRoot, which calls the Auth, GetItem and
			// CanPut methods below.
			PlayerUIRoot.InventoryRoot.AddInventory(this);

			//Stats Watching
			Player.GetStat(StatType.Armor)			.OnChange += OnDeffenceChange;
			// All three damage stats drive OnAttackChange, which reads every value it needs
			// itself, so the stat passed in does not matter.
			Player.GetStat(StatType.DamageMin)		.OnChange += OnAttackChange;
			Player.GetStat(StatType.DamageMax)		.OnChange += OnAttackChange;
			Player.GetStat(StatType.DamageModifier)	.OnChange += OnAttackChange;
			Player.GetStat(StatType.ColdResistance)	.OnChange += OnColdChange;
			Player.GetStat(StatType.Speed)			.OnChange += OnSpeedChange;

			// Shows the starting values, since OnChange fires only on later changes.
			OnDeffenceChange(Player.GetStat(StatType.Armor));
			OnAttackChange(Player.GetStat(StatType.DamageMax));
			OnColdChange(Player.GetStat(StatType.ColdResistance));
			OnSpeedChange(Player.GetStat(StatType.Speed));

			// The equipped weapon's damage is part of the attack total, so equipping, unequipping
			// or switching weapons also recomputes it.
			m_Equipment.ItemEquipped += WeaponInHandChanged;
			m_Equipment.ItemUnequipped += WeaponInHandChanged;
			m_Equipment.EquippedWeaponTypeChanged += WeaponInHandChanged;

			//Character Paint
			m_PlayerCharacter.color = m_ColorStorage.GetColor(Player.Character) + new Color(0.30f, 0.30f, 0.30f, 1f);
			m_PlayerCharacter.text = Player.Character.ToString();
			// The nickname comes from the director replica for this player's UID.
			string nickName = Locator.ObjectCreator.DirectorReplica.GetByUID(Player.UID).PlayerId.ToNickname();
			// Names over 25 characters are cut to 22 plus "...", so a 30-character name is shown
			// as 25 characters.
			if (nickName.Length > 25)
			{
				nickName = nickName.Substring(0, 22) + "...";
			}
			m_PlayerNickname.text = nickName;
		}

		/// <summary>
		/// Reverses the subscriptions made in OnInit, starting with removal from InventoryRoot.
		/// </summary>
		protected override void OnUninit()
		{
			PlayerUIRoot.InventoryRoot.RemoveInventory(this);
			m_Equipment.ItemEquipped -= UpdateEquippedItem;
			m_Equipment.ItemUnequipped -= UpdateEquippedItem;
			m_Equipment.ItemCountUpdated -= UpdateEquippedItem;
			m_Equipment.EquippedWeaponTypeChanged -= OnEquippedWeaponTypeChanged;
			m_Equipment.EquippedWeaponCountChanged -= OnEquippedWeaponCountChanged;
			PlayerUIRoot.InventoryRoot.MoveItemStateActivated -= OnMoveItemStateActivated;
			PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated -= OnMoveItemStateDeactivated;
			Window.Opened -= OnWindowOpened;
			Window.Closed -= OnWindowClosed;
			PlayerUIRoot.Toolbar.ActiveChanged -= OnToolbarActiveСhanged;
			MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
			m_BuildingToolbarMenu.Activated -= OnBuildingToolbarMenuActivated;
			m_BuildingToolbarMenu.Deactivated -= OnBuildingToolbarMenuDeactivated;
			m_BottomFirstWeaponSlot.Selectable.Submited -= OnFirstWeaponSlotSubmited;
			m_BottomSecondWeaponSlot.Selectable.Submited -= OnSecondWeaponSlotSubmited;
			m_FirstWeaponSlotMain.Selectable.Submited -= OnFirstWeaponSlotSubmited;
			m_SecondWeaponSlotMain.Selectable.Submited -= OnSecondWeaponSlotSubmited;

            foreach (InventorySlotUI slot in this)
			{
                slot.DragBegan -= OnSlotDragBegan;
                slot.Dragged -= OnSlotDragged;
                slot.DragEnded -= OnSlotDragEnded;
            }

			Player.GetStat(StatType.Armor)			.OnChange -= OnDeffenceChange;
			Player.GetStat(StatType.DamageMin)		.OnChange -= OnAttackChange;
			Player.GetStat(StatType.DamageMax)		.OnChange -= OnAttackChange;
			Player.GetStat(StatType.DamageModifier)	.OnChange -= OnAttackChange;
			Player.GetStat(StatType.ColdResistance)	.OnChange -= OnColdChange;
			Player.GetStat(StatType.Speed)			.OnChange -= OnSpeedChange;

			m_Equipment.ItemEquipped -= WeaponInHandChanged;
			m_Equipment.ItemUnequipped -= WeaponInHandChanged;
			m_Equipment.EquippedWeaponTypeChanged -= WeaponInHandChanged;
		}

		/// <summary>
		/// The count is not used; both weapon pairs are re-read from Equipment.
		/// </summary>
		private void OnEquippedWeaponCountChanged(int obj)
		{
			UpdateEquippedWeapon();
		}

		protected override void OnUpdate()
		{

		}

		/// <summary>
		/// Every slot is cleared first, so a slot whose item is gone ends up empty; each equipped
		/// item is then put back through UpdateEquippedItem.
		/// </summary>
		private void UpdateAllEquippedItems()
		{
			foreach (InventorySlotUI slot in this)
			{
				slot.SetItem(null);
			}

			foreach (Item item in m_Equipment.GetAllItems())
			{
				UpdateEquippedItem(item);
			}
		}

		/// <summary>
		/// Helm, armor, arrow and boots live in single slots looked up with DoubleSlotType.None;
		/// weapon and tool refresh both halves of their pair, because the event does not say which
		/// half changed. Other item types are ignored.
		/// </summary>
		private void UpdateEquippedItem(Item item)
		{
			switch (item.type)
			{
				case ItemType.Helm:
					m_HelmSlot.SetItem(m_Equipment.GetItem(item.type, DoubleSlotType.None));
					break;
				case ItemType.Armor:
					m_ArmorSlot.SetItem(m_Equipment.GetItem(item.type, DoubleSlotType.None));
					break;
				case ItemType.Arrow:
					m_ArrowSlot.SetItem(m_Equipment.GetItem(item.type, DoubleSlotType.None));
					break;
				case ItemType.Weapon:
					UpdateEquippedWeapon();
					break;
				case ItemType.Boots:
					m_BootsSlot.SetItem(m_Equipment.GetItem(item.type, DoubleSlotType.None));
					break;
				case ItemType.Tool:
					UpdateEquippedTool();
					break;
			}
		}

		/// <summary>
		/// The same two weapons are shown both in the main slots and in the bottom slots.
		/// </summary>
		private void UpdateEquippedWeapon()
		{
			Item fst = m_Equipment.GetItem(ItemType.Weapon, DoubleSlotType.First);
			Item snd = m_Equipment.GetItem(ItemType.Weapon, DoubleSlotType.Second);
			
			m_FirstWeaponSlotMain.SetItem(fst);
			m_SecondWeaponSlotMain.SetItem(snd);
			m_BottomFirstWeaponSlot.SetItem(fst);
			m_BottomSecondWeaponSlot.SetItem(snd);
		}

		private void UpdateEquippedTool()
		{
			Item fst = m_Equipment.GetItem(ItemType.Tool, DoubleSlotType.First);
			Item snd = m_Equipment.GetItem(ItemType.Tool, DoubleSlotType.Second);
			
			m_FirstToolSlot.SetItem(fst);
			m_SecondToolSlot.SetItem(snd);
		}

		/// <summary>
		/// Each of the four weapon slots is highlighted only if its SlotType equals the active
		/// weapon type.
		/// </summary>
		private void OnEquippedWeaponTypeChanged(DoubleSlotType slot)
		{
			m_BottomFirstWeaponSlot.Activate(slot == m_BottomFirstWeaponSlot.SlotType);
			m_BottomSecondWeaponSlot.Activate(slot == m_BottomSecondWeaponSlot.SlotType);
			m_FirstWeaponSlotMain.Activate(slot == m_FirstWeaponSlotMain.SlotType);
			m_SecondWeaponSlotMain.Activate(slot == m_SecondWeaponSlotMain.SlotType);
		}		 

		/// <summary>
		/// Yields the ten slots in a fixed order; loops elsewhere that name EquipmentSlotUI as the
		/// loop type cast each one.
		/// </summary>
		public IEnumerator<InventorySlotUI> GetEnumerator()
		{
			yield return m_HelmSlot;
			yield return m_ArmorSlot;
			yield return m_BootsSlot;
			yield return m_FirstWeaponSlotMain;
			yield return m_SecondWeaponSlotMain;
			yield return m_ArrowSlot;
			yield return m_BottomFirstWeaponSlot;
			yield return m_BottomSecondWeaponSlot;
			yield return m_FirstToolSlot;
			yield return m_SecondToolSlot;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns null for a null slot, when the Equipment lacks authority (after logging an
		/// error), or when the slot is not one of the ten; otherwise pops the item at that slot's
		/// ItemType and SlotType.
		/// </summary>
		public Item AuthPopItem(InventorySlotUI slot)
		{
			if (slot == null) return null;
			if (!m_Equipment.HasAuthority)
			{
				Debug.LogError("Trying Pop Item From UI Without Authority on Equipment");
				return null;
			}
			foreach (EquipmentSlotUI equipmentSlot in this)
			{
				if (slot.Equals(equipmentSlot))
				{
					return m_Equipment.AuthPop(equipmentSlot.ItemType, equipmentSlot.SlotType);
				}
			}
			return null;
		}

		/// <summary>
		/// Accepts only an EquipmentSlotUI whose ItemType equals the item's type and that belongs
		/// to this controller; the result is whether AuthEquip succeeded for that slot's SlotType.
		/// </summary>
		public bool AuthPutItem(InventorySlotUI slot, Item item)
		{
			if (slot == null) return false;
			if (!(slot is EquipmentSlotUI)) return false;
			EquipmentSlotUI equipSlot = slot as EquipmentSlotUI;
			if (!m_Equipment.HasAuthority)
			{
				Debug.LogError("Trying Pop Item From UI Without Authority on Equipment");
				return false;
			}
			if (equipSlot.ItemType == item.type)
			{
				foreach (EquipmentSlotUI equipmentSlot in this)
				{
					if (equipSlot.Equals(equipmentSlot))
					{
						return m_Equipment.AuthEquip(item, equipmentSlot.SlotType);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns how many items were not placed: 0 on success or for a null item, and the item's
		/// full Count when authority is missing or AuthEquip fails. It passes DoubleSlotType.None
		/// rather than naming a half.
		/// </summary>
		public int AuthPutItem(Item item)
		{
			if (item == null) return 0;
			if (!m_Equipment.HasAuthority)
			{
				Debug.LogError("Trying put Item to UI Without Authority on Equipment");
                return (int)item.Count;
			}
            if (!m_Equipment.AuthEquip(item, DoubleSlotType.None)) return (int)item.Count;
			return 0;
		}

		/// <summary>
		/// Reads the item live from Equipment rather than from what the slot currently displays.
		/// </summary>
		public Item GetItem(InventorySlotUI slot)
		{
			if (slot == null) return null;
			foreach (EquipmentSlotUI equipmentSlot in this)
			{
				if (slot.Equals(equipmentSlot))
				{
					return m_Equipment.GetItem(equipmentSlot.ItemType, equipmentSlot.SlotType);
				}
			}
			return null;
		}

		/// <summary>
		/// Casts the slot directly to EquipmentSlotUI; a slot can take an item only while it is
		/// interactable and its ItemType equals the item's type.
		/// </summary>
		public bool CanPut(InventorySlotUI slot, Item item)
		{
			return slot.Interactable && ((EquipmentSlotUI)slot).ItemType == item.type;
		}

		public void ActivateInteractable(bool activate)
		{
			foreach (InventorySlotUI slot in this)
			{
				ActivateInteractable(slot, activate);
			}
		}

		public void ActivateInteractable(InventorySlotUI slot, bool activate)
		{
			slot.Interactable = activate;
		}

        /// <summary>
        /// Adds this controller as the source before passing the event on; Dragged passes only slot
        /// and event data.
        /// </summary>
        private void OnSlotDragBegan(InventorySlotUI slot, PointerEventData eventData)
        {
			DragBegan(this, slot, eventData);
        }

        private void OnSlotDragged(InventorySlotUI slot, PointerEventData eventData)
        {
			Dragged(slot, eventData);
        }

        private void OnSlotDragEnded(InventorySlotUI slot, PointerEventData eventData)
        {
			DragEnded(this, slot, eventData);
        }

		/// <summary>
		/// The bottom weapon slots are shown or hidden together with the toolbar.
		/// </summary>
		private void OnToolbarActiveСhanged(bool active)
		{
			m_BottomWeaponsRoot.SetActive(active);
		}

		/// <summary>
		/// When the building menu closes, the bottom weapons reappear only if the toolbar is still
		/// active in the hierarchy.
		/// </summary>
		private void OnBuildingToolbarMenuDeactivated()
		{
			m_BottomWeaponsRoot.SetActive(PlayerUIRoot.Toolbar.gameObject.activeInHierarchy);
		}

		private void OnBuildingToolbarMenuActivated()
		{
			m_BottomWeaponsRoot.SetActive(false);
		}

		/// <summary>
		/// The swap-weapons hint is shown only when the keyboard is the current device.
		/// </summary>
		private void OnCurrentInputDeviceChanged()
		{
			m_SwapWeaponsHint.enabled = MappingController.CurrentInputDevice == InputDeviceType.Keyboard;
		}

		/// <summary>
		/// Submitting either first weapon slot, main or bottom, selects the First weapon.
		/// </summary>
		private void OnFirstWeaponSlotSubmited(CustomSelectable _s)
		{
			m_Equipment.AuthChooseWeaponTypeDirectly(DoubleSlotType.First);
		}

		private void OnSecondWeaponSlotSubmited(CustomSelectable _s)
		{
			m_Equipment.AuthChooseWeaponTypeDirectly(DoubleSlotType.Second);
		}

		/// <summary>
		/// While an item is being moved, only slots whose ItemType equals the item's type stay
		/// interactable; a null item leaves the slots unchanged.
		/// </summary>
		private void OnMoveItemStateActivated(Item item)
		{
			if (item == null) return;
			ActivateInteractable(false);
			foreach (EquipmentSlotUI slot in this)
			{
				if (item.type == slot.ItemType)
				{
					ActivateInteractable(slot, true);
				}
			}
		}

		/// <summary>
		/// Ending the move makes every slot interactable again.
		/// </summary>
		private void OnMoveItemStateDeactivated()
		{
			ActivateInteractable(true);
		}

		/// <summary>
		/// The controller's own GameObject stays active on close; only m_MainWindowObject and the
		/// player preview are hidden.
		/// </summary>
		private void OnWindowClosed()
		{
			gameObject.SetActive(true);
			m_MainWindowObject.SetActive(false);
			m_PlayerOverview.ActivateOverview(false);
			Activated(this, false);
			MappingController.UnregisterMapping(m_CloseMapings);
		}

		private void OnWindowOpened()
		{
			gameObject.SetActive(true);
			m_MainWindowObject.SetActive(true);
			m_PlayerOverview.ActivateOverview(true);
			Activated(this, true);
			MappingController.RegisterMapping(m_CloseMapings);
		}

		private void OnDeffenceChange(Stat stat)
		{
			m_DeffenceStatText.text = ((int)stat.value).ToString();
		}

		/// <summary>
		/// Shown attack is the average of min and max damage, each being the stat plus the equipped
		/// weapon's base, scaled by DamageModifier as a percentage (1.0 when that stat is missing).
		/// Example: stats 4 and 6, weapon 10 and 20, modifier 150 give min 14, max 26, and (14 +
		/// 26) * 1.5 / 2 = 30. Each cast to int truncates.
		/// </summary>
		private void OnAttackChange(Stat a)
		{
			Item item = m_Equipment.EquippedWeapon;
			int toMin = 0;
			int toMax = 0;
			if (item != null)
			{
				toMin = (int)Weapon.Info(item.id).min;
				toMax = (int)Weapon.Info(item.id).max;
			}
			float percent = 1.0f;
			Stat damageModifier = Player.GetStat(StatType.DamageModifier);
			if (damageModifier != null)
			{
				percent = damageModifier.value / 100.0f;
			}
			int min = (int)Player.GetStat(StatType.DamageMin).value + toMin;
			int max = (int)Player.GetStat(StatType.DamageMax).value + toMax;
			int weaponDamage = (int)((min + max) * percent / 2.0f);

			m_AttackStatText.text = weaponDamage.ToString();
		}

		/// <summary>
		/// Two overloads let the same recomputation follow both the slot-type event and the item
		/// events.
		/// </summary>
		private void WeaponInHandChanged(DoubleSlotType slotType)
		{
			OnAttackChange(Player.GetStat(StatType.DamageMax));
		}

		private void WeaponInHandChanged(Item item)
		{
			OnAttackChange(Player.GetStat(StatType.DamageMax));
		}

		private void OnColdChange(Stat stat)
		{
			m_ColdStatText.text = ((int)stat.value).ToString();
		}

		private void OnSpeedChange(Stat stat)
		{
			m_SpeedStatText.text = ((int)stat.value).ToString();
		}

		/// <summary>
		/// Only the left mouse button rotates. Adding RotateY to the start point resumes from the
		/// last angle: with RotateY 30 and a press at x 500, the start becomes 530.
		/// </summary>
		public void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.pointerId != PointerInputModule.kMouseLeftId) return;

			m_StartMousePosition = Input.mousePosition;
			m_StartMousePosition.x += RotateY;
		}

		/// <summary>
		/// Moving the mouse left raises RotateY and turns the preview to a negative Y angle: a
		/// 75-pixel move left from a fresh start gives RotateY 75 and a Y angle of -20 degrees.
		/// </summary>
		public void OnDrag(PointerEventData eventData)
		{
			if (eventData.pointerId != PointerInputModule.kMouseLeftId) return;

			RotateY = m_StartMousePosition.x - Input.mousePosition.x;
			m_RotateVector.y = -RotateY / m_RotateSpeed;
			m_PlayerOverview.PlayerOverviewTransform.localRotation = Quaternion.Euler(m_RotateVector);
		}
	}
}
