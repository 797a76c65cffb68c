/*
 * Zoom levels numbered from 1 (Min 1, Medium 2, Max 3), so zero has no name.
 */
namespace BrandNewUI
{
	public enum ZoomMode
	{
		Min = 1,
		Medium,
		Max
	}
}
