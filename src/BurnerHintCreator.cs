/*
 * Drives the "add fuel" hint on a burner and keeps its roast line current. OnInit subscribes to
 * the player's inventory slot events and the burner's RoastingItemChanged, and OnUninit removes
 * the same three handlers. Every event, and each activation, calls SetRoastItem with the active
 * item when the current hint is a BurnerHint.
 */
using UnityEngine;
using BrandNewUI;

public class BurnerHintCreator : UIHintCreator<Burner>
{
	public BurnerUI BurnerUI;

	protected override ShowingType Type => ShowingType.Both;

	protected override Vector3 HintOffset => Vector3.zero;

	protected override string HintText => "Dialog:Terminal:AddFuel".T().ToUpper();

	/// <summary>
	/// Each subscription here has a matching removal in OnUninit. Adding one without the other
	/// would leave handlers calling into a released creator.
	/// </summary>
	protected override void OnInit()
	{
		base.OnInit();
		base.Player.Inventory.SlotActivated += OnSlotChangedWhenRoasting;
		base.Player.Inventory.SlotChanged += OnSlotChangedWhenRoasting;
		base.Target.RoastingItemChanged += OnRoastingItemChanged;
	}

	protected override void OnUninit()
	{
		base.OnUninit();
		base.Player.Inventory.SlotActivated -= OnSlotChangedWhenRoasting;
		base.Player.Inventory.SlotChanged -= OnSlotChangedWhenRoasting;
		base.Target.RoastingItemChanged -= OnRoastingItemChanged;
	}

	private void OnSlotChangedWhenRoasting(int _slot)
	{
		UpdateRoastingHint();
	}

	private void OnRoastingItemChanged(Item _item)
	{
		UpdateRoastingHint();
	}

	private void UpdateRoastingHint()
	{
		// The type check skips prefabs whose hint component is not a BurnerHint, and the null
		// check covers a hint that has not been created yet.
		if (!(Hint == null) && Hint is BurnerHint)
		{
			(Hint as BurnerHint).SetRoastItem(base.Player.Inventory.Active, base.Target);
		}
	}

	/// <summary>
	/// Refreshing after the base call lets a newly shown hint reflect the item already in hand,
	/// before any slot event arrives.
	/// </summary>
	public override void ActivateHint(bool active, OwnerType owner = OwnerType.None)
	{
		base.ActivateHint(active, owner);
		if (active)
		{
			OnSlotChangedWhenRoasting(base.Player.Inventory.ActiveSlot);
		}
	}

	/// <summary>
	/// The hint is parented under BurnerUI.HintsRoot, so the BurnerUI field must be assigned before
	/// a hint is created.
	/// </summary>
	protected override UIHint CreateHint()
	{
		return Object.Instantiate(m_UIHintPrefab, BurnerUI.HintsRoot);
	}
}
