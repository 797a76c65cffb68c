/*
 * State transition kind: Enter (0) or Exit (1).
 */
namespace BrandNewUI
{
	public enum StateActionType
	{
		Enter,
		Exit
	}
}
