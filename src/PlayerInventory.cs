/*
 * Player inventory on the generic Inventory base, adding an active slot and sizing its slots from
 * the player's slots stat. On the authority the size follows that stat through its change event.
 * Initial data places an energy bar and, when a Steam DLC is installed, three masks into fixed
 * slots. Setting ActiveSlot raises SlotActivated and marks the data dirty for syncing.
 */
using System.Linq;
using NetObjects;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Steamworks;

/// <summary>
/// Инвентарь игрока
/// </summary>
public class PlayerInventory : Inventory<PlayerInventoryData>, IPlayerInventory
{
  /// <summary>
  /// Steam app id дополнения с масками
  /// </summary>
  private const uint MasksDlcAppId = 0u;

  /// <summary>
  /// Игрок-владелец инвентаря
  /// </summary>
  private Player m_Player;

  /// <summary>
  /// Слот, который активен
  /// </summary>
  public ushort ActiveSlot
  {
    get { return Data.ActiveSlot; }
    set
    {
      // Repeats and slots that HasSlot rejects are dropped before the authority check, so these
      // cases log nothing.
      if (Data.ActiveSlot == value || !HasSlot(value)) return;

      if (!HasAuthority)
      {
        Debug.LogError("Trying to change active slot witout authority");
        return;
      }

      Data.ActiveSlot = value;

      SlotActivated(value);

      SetDirty("ActiveSlot.set");
    }
  }

  public override Player Player
  {
    // Searches parents including inactive objects and caches the first match, and a null result is
    // searched again on the next access.
    get { return m_Player != null ? m_Player : (m_Player = GetComponentsInParent<Player>(true).FirstOrDefault()); }
  }

  /// <summary>
  /// Вызывается при завершении инициализации
  /// </summary>
  public override void OnInit(bool hasAuthority)
  {
    base.OnInit(hasAuthority);

    TryCreateInitialInventory();

    // Non-authority peers remove the handler, so only the authority resizes the inventory when the
    // stat changes.
    if (HasAuthority)
      Player.slots.OnChange += OnSlotsStatChanged;
    else
      Player.slots.OnChange -= OnSlotsStatChanged;

    if (hasAuthority)
      OnInitialized();
  }

  /// <summary>
  /// Вызывается каждый кадр
  /// </summary>
  public override void OnUpdate()
  {
    base.OnUpdate();
  }

  public override void OnAuthority(bool hasAuthority)
  {
    base.OnAuthority(hasAuthority);
    TryCreateInitialInventory();
  }

  private void TryCreateInitialInventory()
  {
    if (Player == null)
      return;

    if (!HasAuthority)
      return;

    AuthChangeSize((int)Player.slots.value);
  }

  public event System.Action OnInitialized = delegate { };

  public event System.Action<int> SlotActivated = delegate { };

  public Item Active
  {
    // Returns null when the active slot lies beyond the current size, for example after the slots
    // stat shrinks the inventory.
    get { return (ActiveSlot >= 0 && ActiveSlot < Size) ? Data.Slots[ActiveSlot] : null; }
  }

  public IEnumerator<Item> GetEnumerator()
  {
    return Data.Slots.GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return Data.Slots.GetEnumerator();
  }

  public override void CreateInitialData()
  {
    base.CreateInitialData();

    AuthChangeSize((int)Player.slots.value);

    AuthAdd(new Item("EnergyBar", 1));
    // Each add is followed by a swap of slot 0 with a fixed slot, which puts the items in set
    // positions.
    AuthSwapSlots(0, 2);

    if (SteamManager.Initialized && SteamApps.BIsDlcInstalled(new AppId_t(MasksDlcAppId)))
    {
      AuthAdd(new Item("WolfMask", 1));
      AuthSwapSlots(0, 7);
      AuthAdd(new Item("DeerMask", 1));
      AuthSwapSlots(0, 6);
      AuthAdd(new Item("BoarMask", 1));
      AuthSwapSlots(0, 5);
    }
  }

  private void OnDestroy()
  {
    if (Player != null)
      Player.slots.OnChange -= OnSlotsStatChanged;
  }

  private void OnSlotsStatChanged(Stat stat)
  {
    AuthChangeSize((int)stat.value);
  }

  public int GetTotalItemCount(string itemID, int addToTotalCount = 0)
  {
    // Sums Count over non-empty slots with a matching id, then adds the offset, so stacks of 3 and
    // 2 with an offset of 1 give 6.
    return this.Where(a => a != null && a.id == itemID).Select(a => a.Count).Sum(a => (int)a) + addToTotalCount;
  }

  public int IndexOf(Item item)
  {
    return Data.Slots.IndexOf(item);
  }
}
