/*
 * Kinds of subscribed input values: looking direction, move direction and scroll.
 */
namespace BrandNewUI
{
	public enum SubscribedValueType
	{
		LookingDirection,
		MoveDirection,
		Scroll
	}
}
