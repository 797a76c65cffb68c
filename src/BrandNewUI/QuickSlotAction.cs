/*
 * Quick-slot triggers told apart by modifier: ShiftClick (0) and CtrlClick (1).
 */
namespace BrandNewUI
{
	public enum QuickSlotAction
	{
		ShiftClick,
		CtrlClick
	}
}
