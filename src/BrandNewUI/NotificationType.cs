/*
 * Notification direction: Add (0) or Remove (1).
 */
namespace BrandNewUI
{
	public enum NotificationType
	{
		Add,
		Remove
	}
}
