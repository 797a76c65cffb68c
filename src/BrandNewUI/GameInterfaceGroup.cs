/*
 * Nine screen-anchor groups numbered 0 to 8 row by row, plus All at 9.
 */
namespace BrandNewUI
{
	public enum GameInterfaceGroup
	{
		TopLeft,
		TopMid,
		TopRight,
		CenterLeft,
		CenterMid,
		CenterRight,
		BottomLeft,
		BottomMid,
		BottomRight,
		All
	}
}
