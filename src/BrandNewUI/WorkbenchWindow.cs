/*
 * Drives the workshop crafting window by filling a recipe list section and a recipe info section
 * from the player's workshop data and wiring gamepad controls into its selectable root. OnInit
 * appends a mapping set to Root.MainMappings and hooks the SimpleWindow's open and close events,
 * so the open and close handlers only run after it. Opening subscribes to inventory and recipe
 * section events and registers the mappings. Closing removes those subscriptions, unregisters the
 * mappings and closes the current building through the player. While the window is open, selecting
 * a recipe shows its info, using one starts crafting, and any inventory slot change refreshes both
 * sections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
  public class WorkbenchWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
  {
    [SerializeField]
    [Header("Sections")]
    private WorkshopRecieptsSection m_RecieptsSection;
    [SerializeField]
    private WorkshopRecieptInfoSection m_RecieptInfoSection;
    [SerializeField]
    private Text m_BuildingLevel;
    [SerializeField]
    private KeyHint[] m_Hints;
    [SerializeField]
    private ScrollToSelection m_ScrollToSelection;
    [SerializeField]
    private float m_UpgradeTime = 1f;
    private SimpleWindow m_Window;
    private PlayerBuildingData m_WorkshopData;

    public SimpleWindow Window
    {
      get
      {
        // The SimpleWindow on the same object is cached and looked up again if it is missing or
        // destroyed.
        if (!(this.m_Window == null))
          return this.m_Window;
        return this.m_Window = this.GetComponent<SimpleWindow>();
      }
    }

    public event Action Opened = () => {};

    public event Action Closed = () => {};

    public KeyValueStorage.UID ObjectUID { get; private set; }

    void IObjectWindow.SetObjectUID(KeyValueStorage.UID objectUID)
    {
      // The UID is only stored; the data shown comes from Player.Buildings.WorkshopInfo, not from
      // a lookup by this UID.
      this.ObjectUID = objectUID;
      this.m_WorkshopData = this.Player.Buildings.WorkshopInfo;
      this.m_BuildingLevel.text = this.Player.Buildings.WorkshopInfo.Level.ToString();
      // The list's delegate reads the level through Player.Buildings on every call, while the info
      // section's delegate reads it from the m_WorkshopData field set here.
      this.m_RecieptsSection.Open(this.Player, this.Root, () => this.Player.Buildings.WorkshopInfo.Level, null);
      this.m_RecieptInfoSection.Open(this.Player, () => this.m_WorkshopData.Level, this, null);
    }

    protected override void OnInit()
    {
      base.OnInit();
      foreach (KeyHint hint in this.m_Hints)
        hint.Init(this.MappingController);
      Action<InputKeyActionType> closeAction = type =>
      {
        // Back closes the window only on a key press, only while selection movement is not
        // blocked, and only when the root has a current selectable.
        if (type != InputKeyActionType.Down || this.BlockMoveSelection || this.Root.CurrentSelectable == null)
          return;
        this.Window.Close();
      };
      Action<InputKeyActionType> previousTabAction = type =>
      {
        // Tab switching through RotateLeft and RotateRight reacts only to gamepad presses.
        if (type != InputKeyActionType.Down || this.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
          return;
        this.m_RecieptsSection.PreviousTab();
      };
      Action<InputKeyActionType> nextTabAction = type =>
      {
        if (type != InputKeyActionType.Down || this.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
          return;
        this.m_RecieptsSection.NextTab();
      };
      Action<InputKeyActionType> scrollUpAction = type =>
      {
        if (type != InputKeyActionType.Hold)
          return;
        // Scroll speed scales with the scrollbar handle size, which a ScrollRect sets to the
        // visible fraction of its content. With size 0.2 the position moves 5 × 0.2 = 1.0
        // normalized unit per second, about 0.017 per frame at 60 frames per second. A higher
        // position is further up, clamped at 1.
        float delta = Time.deltaTime * 5f * this.m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
        float position = this.m_ScrollToSelection.ScrollRect.verticalNormalizedPosition + delta;
        if ((double) position > 1.0)
          position = 1f;
        this.m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = position;
      };
      Action<InputKeyActionType> scrollDownAction = type =>
      {
        if (type != InputKeyActionType.Hold)
          return;
        float delta = Time.deltaTime * 5f * this.m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
        float position = this.m_ScrollToSelection.ScrollRect.verticalNormalizedPosition - delta;
        // Clamped at 0, the bottom of the content.
        if ((double) position < 0.0)
          position = 0.0f;
        this.m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = position;
      };
      // Add's result is assigned back to MainMappings. The directional entries forward to the
      // root's alternate navigation only on a gamepad, so other devices get nothing from them in
      // this set.
      this.Root.MainMappings = this.Root.MainMappings.Add(new MappingSet("WorkshopTabController", new Dictionary<InputAction, Action<InputKeyActionType>>()
      {
        {
          InputAction.RotateLeft,
          previousTabAction
        },
        {
          InputAction.RotateRight,
          nextTabAction
        },
        {
          InputAction.RightStickUp,
          scrollUpAction
        },
        {
          InputAction.RightStickDown,
          scrollDownAction
        },
        {
          InputAction.Up,
          t =>
          {
            if (this.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
              return;
            this.Root.OnAltUp(t);
          }
        },
        {
          InputAction.Down,
          t =>
          {
            if (this.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
              return;
            this.Root.OnAltDown(t);
          }
        },
        {
          InputAction.Right,
          t =>
          {
            if (this.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
              return;
            this.Root.OnAltRight(t);
          }
        },
        {
          InputAction.Left,
          t =>
          {
            if (this.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
              return;
            this.Root.OnAltLeft(t);
          }
        },
        {
          InputAction.Back,
          closeAction
        }
      }));
      // Attached once here, so every open or close of the window runs the matching method below.
      this.Window.Opened += new Action(this.OnWindowOpened);
      this.Window.Closed += new Action(this.OnWindowClosed);
    }

    private void OnWindowClosed()
    {
      // Removes exactly the subscriptions OnWindowOpened added, so a closed window no longer
      // reacts to inventory or recipe events.
      this.Player.Inventory.SlotChanged -= new Action<int>(this.OnAnySlotChanged);
      this.m_RecieptsSection.OnRecieptSelected -= new Action<WorkshopRecieptIcon>(this.OnReciptSelected);
      this.m_RecieptsSection.OnRecieptUsed -= new Action<WorkshopRecieptIcon>(this.OnRecieptUsed);
      this.Player.Buildings.CmdCloseCurrentBuilding();
      this.Root.UnregisterMapping();
    }

    private void OnWindowOpened()
    {
      this.Player.Inventory.SlotChanged += new Action<int>(this.OnAnySlotChanged);
      this.m_RecieptsSection.OnRecieptSelected += new Action<WorkshopRecieptIcon>(this.OnReciptSelected);
      this.m_RecieptsSection.OnRecieptUsed += new Action<WorkshopRecieptIcon>(this.OnRecieptUsed);
      this.Root.RegisterMapping();
      // Subscriptions and mappings are set before RefreshToDefault, so any selection event the
      // refresh raises already reaches OnReciptSelected.
      this.m_RecieptsSection.RefreshToDefault(true);
    }

    protected override void OnUninit()
    {
      // Reverses the window hooks from OnInit and unregisters the mapping, whether or not the
      // window was closed first.
      this.Window.Opened -= new Action(this.OnWindowOpened);
      this.Window.Closed -= new Action(this.OnWindowClosed);
      this.Root.UnregisterMapping();
    }

    private void OnReciptSelected(WorkshopRecieptIcon rec)
    {
      this.m_RecieptInfoSection.gameObject.SetActive(true);
      this.m_RecieptInfoSection.RefreshInfo(rec);
      // The list is scrolled to the current selection only when a gamepad is the active device.
      if (this.MappingController.CurrentInputDevice != InputDeviceType.GamePad)
        return;
      this.m_ScrollToSelection.ScrollToCurrentSelectable();
    }

    private void OnDeselect(CustomSelectable s)
    {
      // Hides the info section only when the deselected object carries an InventorySlotUI; null or
      // any other selectable leaves it visible.
      if (!(s != null) || !(s.GetComponent<InventorySlotUI>() != null))
        return;
      this.m_RecieptInfoSection.gameObject.SetActive(false);
    }

    private void OnRecieptUsed(WorkshopRecieptIcon rec) => this.m_RecieptInfoSection.StartCraft();

    /// <summary>
    /// The changed slot index is ignored; any change rebuilds the list with Refresh(false) and
    /// refreshes the recipe currently shown.
    /// </summary>
    private void OnAnySlotChanged(int a)
    {
      this.m_RecieptsSection.Refresh(false);
      this.m_RecieptInfoSection.RefreshCurrentInfo();
    }

    /// <summary>
    /// Recipe info follows the section's OnRecieptSelected event rather than this hook, which does
    /// nothing; OnUpdate likewise does no per-frame work.
    /// </summary>
    protected override void WasSelected(CustomSelectable s)
    {
    }

    protected override void OnUpdate()
    {
    }
  }
}
