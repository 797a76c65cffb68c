/*
 * Resource visual states in the order Unbroken, Damaged, Broken, numbered 0 to 2.
 */
namespace NetObjects
{
	public enum ResourceVisualStateType
	{
		Unbroken,
		Damaged,
		Broken
	}
}
