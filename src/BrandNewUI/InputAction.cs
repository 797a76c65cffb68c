/*
 * Serializable input action ids where None is 0 and each member follows the one before it, except
 * at AltLeft.
 */
using System;

namespace BrandNewUI
{
	[Serializable]
	public enum InputAction
	{
		None,
		Up,
		Down,
		Left,
		Right,
		Use,
		Equipment,
		Build,
		Map,
		Journal,
		Chat,
		PlayerList,
		RotateLeft,
		RotateRight,
		SwapWeapons,
		Sprint,
		OpenInventory,
		MoveToCursor,
		LeftAction,
		RightAction,
		Back,
		Console,
		Drop,
		LockTarget,
		PickNextTarget,
		/// <summary>
		/// Pinned to 27, so 25 and 26 have no name and the values after it are shifted: AltLeft is
		/// 27, Slot1 is 43 and IndicatorPanelInvoke is 53. Reordering members would change the
		/// stored numbers.
		/// </summary>
		AltLeft = 27,
		AltRight,
		Accept,
		ToggleToolBar,
		Attack,
		ToggleInventoryMode,
		RightStickUp,
		RightStickDown,
		RightStickLeft,
		RightStickRight,
		MapLegeng,
		Menu,
		ToggleInventoryOrSwapWeapon,
		ChangeZoom,
		Stealth,
		QuickAction,
		Slot1,
		Slot2,
		Slot3,
		Slot4,
		Slot5,
		Slot6,
		Slot7,
		Slot8,
		Slot9,
		Slot10,
		IndicatorPanelInvoke
	}
}
