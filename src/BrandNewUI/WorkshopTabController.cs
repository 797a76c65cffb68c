/*
 * Runs the workshop window tab for one workshop building, set through SetObjectUID. It binds the
 * recipe list, recipe info, manage (upgrade and pack up) and info-button sections to that
 * building, and shows its storage slots only to the owner. Opening the window subscribes to
 * selection and inventory events and registers the gamepad mappings; closing undoes them and
 * closes the current building. Inventory changes refresh every section, except during a
 * frequent-operation burst, which ends with one catch-up refresh. An upgrade plays a timed fill
 * before the authoritative request. Coroutines run on a private JobMaker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NewNetMsg;

namespace BrandNewUI
{
	public class WorkshopTabController : InventoryUIController
	{
		public event Action Opened = delegate {};

		public event Action Closed = delegate {};

		public event Action RecieptSectionFilled = delegate {};

		public IEnumerable<WorkshopRecieptIcon> CurrentRecieptIcons
		{
			get { return m_RecieptsSection.RecieptIcons; }
		}

		public Highlighter UpgradeButtonHighlighter
		{
			get { return m_WorkshopManageSection.UpgradeButtonHighlighter; }
		}

		public Highlighter PackupButtonHighlighter
		{
			get { return m_WorkshopManageSection.PackupButtonHighlighter; }
		}

		public string InfoCurrentRecieptId
		{
			get { return m_RecieptInfoSection.CurrentRecieptId; }
		}

		/// <summary>
		/// False until a workshop is set, and false for anyone but its owner.
		/// </summary>
		public override bool IsInventoryAccessible
		{
			get { return m_Workshop != null && Player.UID == m_Workshop.OwnerUID; }
		}

		[Header("Sections")]
		[SerializeField] private WorkshopRecieptsSection m_RecieptsSection;
		[SerializeField] private WorkshopRecieptInfoSection m_RecieptInfoSection;
		[SerializeField] private WorkshopButtonsSection m_ButtonsSection;
		[SerializeField] private WorkshopManageSection m_WorkshopManageSection;
		[SerializeField] private KeyHint[] m_Hints;
		[SerializeField] private ScrollToSelection m_ScrollToSelection;
		[SerializeField] private GameObject m_StorageHeader;
		[SerializeField] private float m_UpgradeTime = 1f;

		/// <summary>
		/// Workshop Building with own inventory
		/// </summary>
		private IBuilding m_Workshop;

		private MappingSet m_Mappings;
		private bool m_IsIgnoreSlotChanging;

		/// <summary>
		/// OnWindowOpened and UpdateStorageView read m_Workshop, which is set here. The level is
		/// passed as a lambda, so the sections read the current level after upgrades.
		/// </summary>
		public override void SetObjectUID(KeyValueStorage.UID objectUID)
		{
			base.SetObjectUID(objectUID);
			m_Workshop = Locator.ObjectCreator.Get<IBuilding>(ObjectUID);
			m_RecieptsSection.Open(Player, PlayerUIRoot.InventoryRoot.Root, () => m_Workshop.Level, m_Workshop);
			m_WorkshopManageSection.Open(Player, m_Workshop);
			m_RecieptInfoSection.Open(Player, () => m_Workshop.Level, PlayerUIRoot.InventoryRoot, m_Workshop);
		}

		protected override void OnInit()
		{
			base.OnInit();

			foreach (var hint in m_Hints)
			{
				hint.Init(MappingController);
			}

			m_ButtonsSection.Init(Player, MappingController, Locator, PlayerUIRoot);
			m_WorkshopManageSection.UpgradeButton.CursorEntered += OnWasSelected;
			m_WorkshopManageSection.PackupButton.CursorEntered += OnWasSelected;
			m_WorkshopManageSection.UpgradeButton.Submited += UpgradeWorkshop;
			m_WorkshopManageSection.PackupButton.Submited += PackupWorkshop;
			m_WorkshopManageSection.PackupButton.Deselected += OnDeselect;
			m_WorkshopManageSection.UpgradeButton.Deselected += OnDeselect;
			m_RecieptsSection.RecieptsSectionFilled += OnRecieptsFilledOnRecieptSection;

			// Recipe tab switching acts only on key-down and only with a gamepad.
			Action<InputKeyActionType> moveLeftReciepts = (type) =>
			{
				if (type != InputKeyActionType.Down)
					return;
				if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
					m_RecieptsSection.PreviousTab();
			};

			Action<InputKeyActionType> moveRightReciepts = (type) =>
			{
				if (type != InputKeyActionType.Down)
					return;
				if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
					m_RecieptsSection.NextTab();
			};

			Action<InputKeyActionType> moveUp = (type) =>
			{
				if (type != InputKeyActionType.Hold)
					return;

				// The step scales with frame time and scrollbar size; for example, deltaTime 0.02
				// and size 0.25 give 0.025 per frame, clamped to the range 0 to 1.
				var changeValue = Time.deltaTime * 5 * m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
				var position = m_ScrollToSelection.ScrollRect.verticalNormalizedPosition + changeValue;
				if (position > 1) position = 1;
				m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = position;
			};

			Action<InputKeyActionType> moveDown = (type) =>
			{
				if (type != InputKeyActionType.Hold)
					return;

				var changeValue = Time.deltaTime * 5 * m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
				var position = m_ScrollToSelection.ScrollRect.verticalNormalizedPosition - changeValue;
				if (position < 0) position = 0;
				m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = position;
			};

			// Built once here; registered in OnWindowOpened and unregistered in OnWindowClosed and
			// OnUninit.
			m_Mappings = new MappingSet("WorkshopTabController",
				new Dictionary<InputAction, Action<InputKeyActionType>>
				{
                    { InputAction.RotateLeft, moveLeftReciepts },
					{ InputAction.RotateRight, moveRightReciepts },
					{ InputAction.RightStickUp, moveUp },
					{ InputAction.RightStickDown, moveDown },
					{ InputAction.Back, OnBack }
				});
		}

		/// <summary>
		/// Lets other code trigger Back as if the key had been pressed down.
		/// </summary>
		public void InvokeBack()
		{
			OnBack(InputKeyActionType.Down);
		}

		private void OnBack(InputKeyActionType type)
		{
			if (type != InputKeyActionType.Down)
				return;

			// Back is ignored while selection is blocked, as during the upgrade fill, and when
			// nothing is selected.
			if (PlayerUIRoot.InventoryRoot.BlockMoveSelection)
				return;

			if (PlayerUIRoot.InventoryRoot.CurrentSelectable == null)
				return;

			Window.Close();
		}

		protected override void OnWindowOpened()
		{
			base.OnWindowOpened();
			m_RecieptsSection.OnRecieptSelected += OnReciptSelected;
			m_RecieptsSection.OnRecieptUsed += OnRecieptUsed;
			PlayerUIRoot.InventoryRoot.Root.WasSelected += OnWasSelected;

			PlayerUIRoot.InventoryRoot.FrequentInventoryOperationStarted += OnFrequentInventoryOperationsStarted;
			Player.Inventory.SlotChanged += OnAnySlotChanged;
			// The workshop's own inventory is watched too, when present.
			if (m_Workshop != null)
			{
				m_Workshop.Inventory.SlotChanged += OnAnySlotChanged;
			}

			MappingController.RegisterMapping(m_Mappings);
			m_RecieptsSection.RefreshToDefault(true);
			UpdateStorageView();
		}

		protected override void OnWindowClosed()
		{
			base.OnWindowClosed();
			m_RecieptsSection.OnRecieptSelected -= OnReciptSelected;
			m_RecieptsSection.OnRecieptUsed -= OnRecieptUsed;
			PlayerUIRoot.InventoryRoot.Root.WasSelected -= OnWasSelected;

			PlayerUIRoot.InventoryRoot.FrequentInventoryOperationStarted -= OnFrequentInventoryOperationsStarted;
			Player.Inventory.SlotChanged -= OnAnySlotChanged;
			if (m_Workshop != null)
			{
				m_Workshop.Inventory.SlotChanged -= OnAnySlotChanged;
			}

			MappingController.UnregisterMapping(m_Mappings);
			// Closing the window also closes the current building on the player side and resets
			// any craft in progress.
			Player.Buildings.CmdCloseCurrentBuilding();
			m_RecieptInfoSection.ResetCraftProcess();
			m_RecieptsSection.Close();
			// The door sound plays only if the object is still active in the hierarchy.
			if (gameObject.activeInHierarchy)
				Singleton<AudioSystem>.GetInstance().PlayOverlaySound("BuildingDoor", true);
		}

		private void UpdateStorageView()
		{
			// Non-owners see neither the storage slots nor their header.
			if (m_Workshop.OwnerUID != Player.UID)
			{
				m_SlotsRoot.gameObject.SetActive(false);
				m_StorageHeader.gameObject.SetActive(false);
				return;
			}

			m_SlotsRoot.gameObject.SetActive(true);
			m_StorageHeader.gameObject.SetActive(true);
			// Each slot is initialized with its index and the player's WorkshopInfo.
			for (var i = 0; i < m_Slots.Count; i++)
			{
				(m_Slots[i] as ShelterInventorySlot).Init(i, 5, 1, Player.Buildings.WorkshopInfo);
			}
		}

		private void OnWorkshopUpgraded()
		{
			UpdateStorageView();
			m_RecieptInfoSection.RefreshCurrentInfo();
			m_RecieptsSection.Refresh();
			m_ButtonsSection.Refresh(WorkshopButtonsSection.ButtonType.UpgradeButton, Player, m_Workshop);

			// At level 10, the upgrade info panel is swapped for the recipe info panel.
			if (m_Workshop.Level == 10)
			{
				m_ButtonsSection.gameObject.SetActive(false);
				m_RecieptInfoSection.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Besides undoing OnInit's subscriptions, this removes the InventoryRoot and player
		/// inventory handlers added in OnWindowOpened.
		/// </summary>
		protected override void OnUninit()
		{
			if (PlayerUIRoot.InventoryRoot != null)
			{
				PlayerUIRoot.InventoryRoot.Root.WasSelected -= OnWasSelected;
				PlayerUIRoot.InventoryRoot.FrequentInventoryOperationStarted -= OnFrequentInventoryOperationsStarted;
			}

			Player.Inventory.SlotChanged -= OnAnySlotChanged;
			m_WorkshopManageSection.UpgradeButton.CursorEntered -= OnWasSelected;
			m_WorkshopManageSection.PackupButton.CursorEntered -= OnWasSelected;
			m_WorkshopManageSection.UpgradeButton.Submited -= UpgradeWorkshop;
			m_WorkshopManageSection.PackupButton.Submited -= PackupWorkshop;
			m_WorkshopManageSection.PackupButton.Deselected -= OnDeselect;
			m_WorkshopManageSection.UpgradeButton.Deselected -= OnDeselect;
			m_RecieptsSection.RecieptsSectionFilled -= OnRecieptsFilledOnRecieptSection;
			MappingController.UnregisterMapping(m_Mappings);
		}

		/// <summary>
		/// Selecting a recipe swaps to the info panel; with a gamepad, the list also scrolls to the
		/// selection.
		/// </summary>
		private void OnReciptSelected(WorkshopRecieptIcon rec)
		{
			m_RecieptInfoSection.gameObject.SetActive(true);
			m_ButtonsSection.gameObject.SetActive(false);
			m_RecieptInfoSection.RefreshInfo(rec);
			if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
			{
				m_ScrollToSelection.ScrollToCurrentSelectable();
			}
		}

		private void OnWasSelected(CustomSelectable selectable)
		{
			if (selectable == null || PlayerUIRoot.InventoryRoot.BlockMoveSelection)
				return;

			// Selecting or hovering the upgrade or pack-up button shows the matching button info
			// and hides the recipe info; any other selectable leaves the panels unchanged.
			if (selectable.Equals(m_WorkshopManageSection.UpgradeButton))
			{
				m_ButtonsSection.Refresh(WorkshopButtonsSection.ButtonType.UpgradeButton, Player, m_Workshop);
				m_ButtonsSection.gameObject.SetActive(true);
				m_RecieptInfoSection.gameObject.SetActive(false);
			}
			else if (selectable.Equals(m_WorkshopManageSection.PackupButton))
			{
				m_ButtonsSection.Refresh(WorkshopButtonsSection.ButtonType.PackUpButton, Player, m_Workshop);
				m_ButtonsSection.gameObject.SetActive(true);
				m_RecieptInfoSection.gameObject.SetActive(false);
			}
		}

		private void OnDeselect(CustomSelectable s)
		{
			// Both panels hide only when the passed selectable has an InventorySlotUI component.
			if (s != null && s.GetComponent<InventorySlotUI>() != null)
			{
				m_ButtonsSection.gameObject.SetActive(false);
				m_RecieptInfoSection.gameObject.SetActive(false);
			}
		}

		protected override void OnUpdate()
		{
		}

		private void OnRecieptUsed(WorkshopRecieptIcon rec)
		{
			m_RecieptInfoSection.StartCraft();
		}

		private void OnAnySlotChanged(int a)
		{
			// Refreshes are suppressed during a frequent-operation burst.
			if (m_IsIgnoreSlotChanging)
				return;

			m_RecieptsSection.Refresh();
			m_RecieptInfoSection.RefreshCurrentInfo();
			m_WorkshopManageSection.UpdateBuildingLevelView();
		}

		private void OnFrequentInventoryOperationsStarted(bool started)
		{
			m_IsIgnoreSlotChanging = started;

			// When a burst ends, one refresh catches up on every skipped change; the handler
			// ignores the 0.
			if (!started)
				OnAnySlotChanged(0);
		}

		private void OnRecieptsFilledOnRecieptSection()
		{
			RecieptSectionFilled();
		}

		private void UpgradeWorkshop(CustomSelectable a)
		{
			// The workshop and player inventories are checked before the fill starts.
			if (!Player.Buildings.CanUpgradeCurrentBuilding(m_Workshop.Inventory, Player.Inventory))
				return;
			StartCoroutine(UpgradeWorkshopButtonPressed());
		}

		private IEnumerator UpgradeWorkshopButtonPressed()
		{
			// For m_UpgradeTime seconds the button is disabled and selection is blocked. The fill
			// snaps to 1 above 0.975 so it visibly completes; with m_UpgradeTime 1 and time 0.98,
			// the amount becomes 1.
			var time = 0f;
			m_WorkshopManageSection.UpgradeButtonFill.fillAmount = 0;
			m_WorkshopManageSection.UpgradeButton.Interactable = false;
			PlayerUIRoot.InventoryRoot.BlockMoveSelection = true;
			while (time <= m_UpgradeTime)
			{
				var amount = time / m_UpgradeTime;
				if (amount > 0.975f)
					amount = 1;
				m_WorkshopManageSection.UpgradeButtonFill.fillAmount = amount;
				time += Time.deltaTime;
				yield return null;
			}

			PlayerUIRoot.InventoryRoot.BlockMoveSelection = false;
			m_WorkshopManageSection.UpgradeButton.Interactable = true;
			m_WorkshopManageSection.UpgradeButtonFill.fillAmount = 0;

			// The request goes out only after the fill. Its callback refreshes the views; at level
			// 10 it also disables and deselects the upgrade button. When no further upgrade is
			// possible, the callback calls Select(false) on the upgrade button.
			Player.Buildings.AuthUpgradeCurrentBuilding(
				() =>
				{
					if (m_Workshop.Level == 10)
					{
						m_WorkshopManageSection.UpgradeButton.Interactable = false;
						m_WorkshopManageSection.UpgradeButton.OnDeselect();
					}
					m_WorkshopManageSection.UpdateBuildingLevelView();
					OnWorkshopUpgraded();

					if (!Player.Buildings.CanUpgradeCurrentBuilding())
					{
						m_WorkshopManageSection.UpgradeButton.Select(false);
					}
				}, Player.Inventory, m_Workshop.Inventory);

			// Refreshes the upgrade info as soon as the request is issued; the callback refreshes
			// it again.
			m_ButtonsSection.Refresh(WorkshopButtonsSection.ButtonType.UpgradeButton, Player, m_Workshop);
		}

		private void PackupWorkshop(CustomSelectable a)
		{
			// Packing up is refused while the upgrade fill blocks selection.
			if (PlayerUIRoot.InventoryRoot.BlockMoveSelection)
				return;

			Player.Buildings.AuthPackupCurrentBuilding();
			// After packing up, asks the window system to close the workshop window keyed by
			// WorkshopInfo.UID.
			Player.Windows.SendCommand(new CloseWindowCmd() { WindowType = WindowType.Workshop, WindowOwner = Player.Buildings.WorkshopInfo.UID });
		}

		#region Own JobMaker

		private JobMaker _ownJobMaker;

		/// <summary>
		/// Hides MonoBehaviour.StartCoroutine: routines run on a JobMaker made on first use and
		/// named after this GameObject.
		/// </summary>
		protected new Coroutine StartCoroutine(IEnumerator routine)
		{
			if (_ownJobMaker == null)
			{
				_ownJobMaker = JobMaker.CreateJobMakerWithOwner(gameObject.name);
			}
			return _ownJobMaker.StartCoroutine(routine);
		}

		/// <summary>
		/// Stops the routine on both the own JobMaker and this behaviour, covering routines started
		/// either way.
		/// </summary>
		protected new void StopCoroutine(Coroutine routine)
		{
			if (_ownJobMaker != null)
			{
				_ownJobMaker.StopCoroutine(routine);
			}
			base.StopCoroutine(routine);
		}

		protected new void StopCoroutine(IEnumerator routine)
		{
			if (_ownJobMaker != null)
			{
				_ownJobMaker.StopCoroutine(routine);
			}
			base.StopCoroutine(routine);
		}

		protected new void StopAllCoroutines()
		{
			if (_ownJobMaker != null)
			{
				_ownJobMaker.StopAllCoroutines();
			}
			base.StopAllCoroutines();
		}

		#endregion
	}
}
