/*
 * Hint toggled with an OwnerType that defaults to None; content updates default to null text and
 * animated.
 */
namespace BrandNewUI
{
	public interface IHint
	{
		bool IsActive { get; }

		void ActivateHint(bool active, OwnerType owner = OwnerType.None);

		void UpdateHintContent(string text = null, bool animated = true);
	}
}
