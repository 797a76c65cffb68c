/*
 * Grid snapping units, from Meter (0) through Parsec (6).
 */
namespace ProGrids
{
	public enum SnapUnit
	{
		Meter,
		Centimeter,
		Millimeter,
		Inch,
		Foot,
		Yard,
		Parsec
	}
}
